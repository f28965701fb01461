/*
 * Base for these view models, providing three things: a lazily created collection of attached
 * server actions, an UnloadedEvent with a reactive Unloaded stream over it, and Detach. Detach
 * raises UnloadedEvent and then detaches every attached server action. The overrides shown do
 * their own cleanup first and then call this one.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using BELSATEC.Core;

namespace BELSATEC.ViewModels
{
    public class ViewModel : NotifyPropertyChanged, IDetachable
    {
        #region Lazy Loading Managed Properties

        private AttachedObjectCollection<ViewModel, IAttachable> _backingServerActions;
        public AttachedObjectCollection<ViewModel, IAttachable> ServerActions
        {
            get
            {
                // The collection is given this view model as owner; until the first read it does
                // not exist, and Detach then skips it.
                return _backingServerActions ?? (_backingServerActions = new AttachedObjectCollection<ViewModel, IAttachable>(this));
            }
        }

        private IObservable<System.Reactive.EventPattern<EventArgs>> _backingUnloaded;
        public IObservable<System.Reactive.EventPattern<EventArgs>> Unloaded
        {
            get
            {
                // FromEventPattern finds the event by name through reflection, so renaming
                // UnloadedEvent would fail only at runtime.
                return _backingUnloaded ?? (_backingUnloaded = Observable.FromEventPattern<EventArgs>(this, "UnloadedEvent"));
            }
        }

        #endregion

        public virtual void Detach()
        {
            // Unloaded handlers run before any server action is detached.
            if (_backingUnloadedHandler != null)
                _backingUnloadedHandler(this, EventArgs.Empty);

            if (_backingServerActions != null)
                foreach (var serverAction in _backingServerActions)
                    serverAction.Detach();
        }

        private EventHandler _backingUnloadedHandler;
        public event EventHandler UnloadedEvent
        {
            add
            {
                EventHandler initialValue;
                EventHandler current = _backingUnloadedHandler;
                // This is a lock-free add that retries when another thread changed the handler
                // between the read and the compare-exchange.
                do
                {
                    initialValue = current;
                    current = Interlocked.CompareExchange(
                        ref _backingUnloadedHandler,
                        (EventHandler)Delegate.Combine(initialValue, value),
                        initialValue);
                } while (current != initialValue);
            }
            remove
            {
                EventHandler initialValue;
                EventHandler current = _backingUnloadedHandler;
                // The same retry loop is used for removal, with Delegate.Remove in place of
                // Combine.
                do
                {
                    initialValue = current;
                    current = Interlocked.CompareExchange(
                        ref _backingUnloadedHandler,
                        (EventHandler)Delegate.Remove(initialValue, value),
                        initialValue);
                } while (current != initialValue);
            }
        }
    }
}
