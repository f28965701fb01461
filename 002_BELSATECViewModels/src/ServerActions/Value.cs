/*
 * A server action that binds one property of its ViewModel, named by Property, to a value
 * exchanged with the server. Attach looks the property up, keeps its current value as the default,
 * pushes ServerValue into it, and then watches the property so user edits flow into UserValue. A
 * user change builds or reuses a ServerActionOrder and sends it through ServerActionQueue when
 * IsTwoWay and the pre-triggers allow, then blocks further server pushes until the queue raises
 * Reset. Two flags keep the directions apart: one stops server writes from echoing back as user
 * changes, the other stops server values from overwriting a pending user edit.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using BELSATEC.Core;

namespace BELSATEC.ViewModels.ServerActions
{
    public class Value : ServerAction<ViewModel>
    {
        IDisposable _queueResetObserver;
        private ServerContentLoader.OwnedPropertyInfo _propertyInfo;
        /// <summary>
        /// Starts true, so a ServerValue assigned before Attach is only stored; Attach clears it.
        /// </summary>
        bool _preventPropertySet = true;
        bool _isServerInitiatedPropertyUpdating;
        /// <summary>
        /// The property's value read at Attach; ServerValue falls back to it when given null.
        /// </summary>
        object _defaultUserValue;

        public string Property { get; set; }

        ServerActionOrder _serverActionOrder;

        public override void Attach(ViewModel associatedObject)
        {
            base.Attach(associatedObject);

            _isServerInitiatedPropertyUpdating = false;
            _preventPropertySet = false;
            // If the property is not found, nothing is pushed or watched.
            _propertyInfo = ServerContentLoader.GetPropertyInfo(AssociatedObject, Property);
            if (!ServerContentLoader.OwnedPropertyInfo.IsNull(_propertyInfo))
            {
                _defaultUserValue = ServerContentLoader.GetPropertyValue(_propertyInfo);
                // With no server value set beforehand, the property's own value becomes the server
                // value, so the first push writes that same value back.
                if (ServerValue == null)
                    ServerValue = _defaultUserValue;
                // Called explicitly because the setter pushes only on a change, and a ServerValue
                // set before Attach was stored without a push.
                ServerValueChanged(ServerValue);

                // Each change notification hands the new value to UserValue. During a server push,
                // the flag set in ServerValueChanged makes UserValue store it without calling
                // UserValueChanged.
                NotifyPropertyChangedObservable.FromNotifyPropertyChanged(AssociatedObject, Property)
                                               .TakeUntil(Unloaded)
                                               .Subscribe(
                                                    args => UserValue = (args.EventArgs as ExtentedPropertyChangedEventArgs).NewValue);
            }
        }

        object _backingServerValue;
        /// <summary>
        /// When the property type is a value type and the server value is null, it will be assigned the default value provided by the object contructor.
        /// </summary>
        public object ServerValue
        {
            get { return _backingServerValue; }
            set
            {
                if (value == null && _defaultUserValue != null)
                    value = _defaultUserValue;

                // A push happens only when pushes are not blocked and the value differs by Equals.
                // The value is stored either way, so the latest server value is kept even while
                // blocked.
                var change = !_preventPropertySet && (value == null && _backingServerValue != null || value != null && !value.Equals(_backingServerValue));
                _backingServerValue = value;
                if (change)
                    ServerValueChanged(value);
            }
        }

        object _backingUserValue;
        object UserValue
        {
            get { return _backingUserValue; }
            set
            {
                // No user change is reported while a server push is writing the property or while
                // the queue is undoing, and values equal by Equals are ignored.
                var change = !_isServerInitiatedPropertyUpdating && !ServerActionQueue.Current.IsUndoing && (value == null && _backingUserValue != null || value != null && !value.Equals(_backingUserValue));
                _backingUserValue = value;
                if (change)
                    UserValueChanged(value);
            }
        }

        public bool IsTwoWay { get; set; }

        void UserValueChanged(object value)
        {
            // Only two-way bindings whose pre-triggers pass send anything; the blocking further
            // down applies in every case.
            if (IsTwoWay && InvokePreTriggers())
            {
                if (_serverActionOrder == null)
                {
                    // Captures the server value when the order is built, so undo restores the
                    // value from before this edit; the flag keeps that restore from counting as a
                    // user change.
                    var undoValue = ServerValue;
                    _serverActionOrder = ServerActionOrder.Build(ServerID)
                                                          .UndoAction(() =>
                                                          {
                                                              _isServerInitiatedPropertyUpdating = true;
                                                              ServerValue = undoValue;
                                                              _isServerInitiatedPropertyUpdating = false;
                                                          })
                                                          .ServerPending(NotifyServerPending ? AssociatedObject as IServerPending : null);
                }
                _serverActionOrder.Value(value);
                // Example with Trigger Once: the first edit after Attach or a Reset sends the
                // order, and a second edit before the next Reset only updates the kept order's
                // value. Other modes send every edit, deferred when Trigger is Deferred.
                if (Trigger != ValueTriggerMode.Once || !_preventPropertySet)
                {
                    ServerActionQueue.Current.SendAction(_serverActionOrder, Trigger == ValueTriggerMode.Deferred);
                    InvokePostTriggers();
                }
                // Other modes drop the order, so the next edit builds a new one with its own undo
                // value.
                if (Trigger != ValueTriggerMode.Once)
                    _serverActionOrder = null;
            }
            // Set even when nothing was sent, so server pushes stay blocked until the queue
            // resets.
            _preventPropertySet = true;

            // One subscription at a time. The first Reset copies UserValue into ServerValue,
            // stored without a push because pushes are still blocked, then unblocks pushes and
            // drops the order. Completion after Take(1) or Unloaded clears the field so the next
            // edit subscribes again.
            if (_queueResetObserver == null)
                _queueResetObserver = Observable.FromEventPattern(ServerActionQueue.Current, "Reset")
                                                       .TakeUntil(Unloaded)
                                                       .Take(1)
                                                       .Subscribe(_ =>
                                                                    {
                                                                        ServerValue = UserValue;
                                                                        _preventPropertySet = false;
                                                                        _serverActionOrder = null;
                                                                    },
                                                                  () => _queueResetObserver = null);
        }

        public string ServerID { get; set; }
        public bool NotifyServerPending { get; set; }
        public ValueTriggerMode Trigger { get; set; }

        void ServerValueChanged(object value)
        {
            _isServerInitiatedPropertyUpdating = true;
            // Writes ServerValue rather than the parameter; callers set the backing field first,
            // so the two match. Assigning UserValue inside the flag window keeps it in step
            // without calling UserValueChanged.
            ServerContentLoader.SetPropertyValue(_propertyInfo, UserValue = ServerValue);
            _isServerInitiatedPropertyUpdating = false;
        }
    }
}
