/*
 * A server action attached to a view model that, while enabled, listens to ValueChanged on an
 * IValueProvider and sends each new value to the server together with the event's undo callback.
 * It finds the provider by reading, through reflection, the view model property whose name is
 * stored in ValueProvider. It starts enabled, so the subscription is made at Attach. The
 * subscription ends on Unloaded, which the base Detach raises, or when IsEnabled is set to false.
 */
using System;
using System.Reactive.Linq;
using System.Reflection;
using BELSATEC.Core;



namespace BELSATEC.ViewModels.ServerActions
{
    public class ComputedValue : ServerAction<ViewModel>
    {
        IDisposable _eventHandler;

        #region IAttachable

        public override void Attach(ViewModel associatedObject)
        {
            base.Attach(associatedObject);
            if (IsEnabled)
            {
                IsEnabledChanged(true);
            }
        }

        #endregion

        #region IsEnabled property

        /// <summary>
        /// Defaults to true, so attaching is enough to start sending values.
        /// </summary>
        bool _backingIsEnabled = true;

        private void IsEnabledChanged(bool isEnabled)
        {

            // Toggling IsEnabled while detached only stores the flag.
            if (AssociatedObject != null)
            {
                if (!isEnabled)
                {

                    if (_eventHandler != null)
                    {
                        _eventHandler.Dispose();
                        _eventHandler = null;
                    }
                }
                else
                {
                    IValueProvider valueProviderInstance = null;
                    // Public instance property lookup by name. A missing property, a null value or
                    // a value that is not an IValueProvider leaves the action without a
                    // subscription, and no error is raised.
                    PropertyInfo pi = AssociatedObject.GetType().GetProperty(ValueProvider);
                    if (pi != null)
                    {
                        valueProviderInstance = pi.GetValue(AssociatedObject, null) as IValueProvider;
                    }
                    if (valueProviderInstance != null)
                    {
                        // TakeUntil(Unloaded) ends the stream when the base Detach raises
                        // UnloadedEvent, since Detach is not overridden here.
                        _eventHandler = Observable.FromEventPattern<ValueProviderArgs>(valueProviderInstance, "ValueChanged")
                                                  .TakeUntil(Unloaded)
                                                  .Subscribe((v) =>
                                                             {


                                                                 if (!string.IsNullOrEmpty(ServerID))
                                                                 {
                                                                     // With a ServerID, the value travels as escaped
                                                                     // data: ServerID "qty" and value "3" give
                                                                     // ServerValue "qty/3".
                                                                     ServerActionQueue.Current.SendAction(ServerActionOrder.Build(ServerID).Value(v.EventArgs.Value).UndoAction(v.EventArgs.UndoAction), false);
                                                                 }
                                                                 else
                                                                 {
                                                                     // Without a ServerID, the value itself becomes the
                                                                     // order ID and is not escaped: value "a/b" gives
                                                                     // ServerValue "a/b" as it stands.
                                                                     ServerActionQueue.Current.SendAction(ServerActionOrder.Build(v.EventArgs.Value).UndoAction(v.EventArgs.UndoAction), false);
                                                                 }
                                                             });
                    }
                }
            }
        }

        public bool IsEnabled
        {
            get { return _backingIsEnabled; }
            set
            {
                // Only a real change resubscribes or disposes.
                if (_backingIsEnabled != value)
                {
                    _backingIsEnabled = value;
                    IsEnabledChanged(_backingIsEnabled);
                }
            }
        }
        #endregion

        #region ServerID property

        ///<summary>ID to send to server.</summary>
        public string ServerID { get; set; }

        #endregion

        /// <summary>
        /// Name of the view model property that holds the IValueProvider.
        /// </summary>
        public string ValueProvider { get; set; }

    }
}
