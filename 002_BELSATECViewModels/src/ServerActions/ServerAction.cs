/*
 * Abstract base for actions attached to one object of type O. It holds two lazily created trigger
 * collections, pre and post, and runs each in order until a trigger returns false. An Unloaded
 * observable is built over UnloadedEvent, which Detach raises before clearing AssociatedObject.
 * Subscribers that use TakeUntil(Unloaded) therefore end while the object is still set. The
 * untyped IAttachable methods cast and forward to the typed virtual Attach and Detach that
 * subclasses override.
 */
using System;
using System.Reactive.Linq;

namespace BELSATEC.ViewModels.ServerActions
{
    public abstract class ServerAction<O> : IAttachable<O>, IAttachable where O : class
    {
        #region Triggers property

        AttachedObjectCollection<ServerAction<O>, ITrigger> _backingPreTriggers;

        public AttachedObjectCollection<ServerAction<O>, ITrigger> PreTriggers
        {
            get
            {
                // Created on first access, with this action as the owner passed to the collection.
                return _backingPreTriggers ?? (_backingPreTriggers = new AttachedObjectCollection<ServerAction<O>, ITrigger>(this));
            }
        }

        protected bool InvokePreTriggers()
        {
            // Without a collection nothing needs to run, and the check avoids creating one just to
            // find it empty.
            if(_backingPreTriggers == null)
            {
                return true;
            }
            foreach(ITrigger trigger in _backingPreTriggers)
            {
                // Stops at the first trigger returning false, so later triggers in the list are
                // skipped and the caller gets false.
                if(!trigger.Invoke())
                {
                    return false;
                }
            }
            return true;
        }

        AttachedObjectCollection<ServerAction<O>, ITrigger> _backingPostTriggers;

        public AttachedObjectCollection<ServerAction<O>, ITrigger> PostTriggers
        {
            get
            {
                return _backingPostTriggers ?? (_backingPostTriggers = new AttachedObjectCollection<ServerAction<O>, ITrigger>(this));
            }
        }

        protected bool InvokePostTriggers()
        {
            if(_backingPostTriggers == null)
            {
                return true;
            }
            foreach(ITrigger trigger in _backingPostTriggers)
            {
                if(!trigger.Invoke())
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Unloaded event

        IObservable<System.Reactive.EventPattern<EventArgs>> _backingUnloaded;

        ///<summary>Notifies when <see cref="AssociatedObject"/> is unloaded.</summary>
        public IObservable<System.Reactive.EventPattern<EventArgs>> Unloaded
        {
            // Built once and cached; each subscription adds its own handler to UnloadedEvent
            // through reflection on the event name.
            get { return _backingUnloaded ?? (_backingUnloaded = Observable.FromEventPattern<EventArgs>(this, "UnloadedEvent")); }
        }

        public event EventHandler UnloadedEvent;

        #endregion

        #region IAttachable

        /// <summary>
        /// Explicit implementation, reachable only through IAttachable; a null or mistyped argument
        /// throws ArgumentException instead of attaching.
        /// </summary>
        void IAttachable.Attach(object associatedObject)
        {
            O o = associatedObject as O;
            if (o == null)
            {
                throw new ArgumentException(string.Format("Cannot attach an object of type '{0}' to an object of type {1}!", typeof(ServerAction<O>), typeof(O)), "associatedObject");
            }
            Attach(o);
        }

        void IAttachable.Detach()
        {
            Detach(this.AssociatedObject);
        }

        public O AssociatedObject
        {
            get;
            // Private setter: only the typed Attach and Detach change it.
            private set;
        }

        public virtual void Attach(O associatedObject)
        {
            AssociatedObject = associatedObject;
        }

        public virtual void Detach(O associatedObject)
        {
            // Raised before the reference is cleared, so handlers and ending subscriptions can
            // still use AssociatedObject.
            if (UnloadedEvent != null)
            {
                UnloadedEvent(this, EventArgs.Empty);
            }
            AssociatedObject = default(O);
        }

        #endregion
    }

}
