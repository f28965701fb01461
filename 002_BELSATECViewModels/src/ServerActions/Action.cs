/*
 * A server action attached to any object. While it is both attached and enabled, it listens to the
 * event named by Event on that object and turns each occurrence into an order for
 * ServerActionQueue using ServerID. Local actions first go through
 * FocusService.ExecuteLocalAction, whose LocalActionArgs decide whether to forward to the server
 * and can supply an undo callback plus callbacks around the send. Non-local actions flip focus and
 * send directly. Both kinds defer the send through Server.Current.DeferAction, wrapped in
 * AddPendingAction and RemovePendingAction so that a queue undo waits for them.
 */
using System;
using System.Reactive.Linq;
using nRoute;
using nRoute.Components;
using BELSATEC.Core;

namespace BELSATEC.ViewModels.ServerActions
{
    public class Action : ServerAction<object>
    {
        IDisposable _eventHandler;

        #region IAttachable

        /// <summary>
        /// If IsEnabled was set before attaching, the subscription is created here, because
        /// IsEnabledChanged does nothing while AssociatedObject is null.
        /// </summary>
        public override void Attach(object associatedObject)
        {
            base.Attach(associatedObject);
            if(IsEnabled)
            {
                IsEnabledChanged(true);
            }
        }

        public override void Detach(object associatedObject)
        {
            // The subscription is disposed before the base raises Unloaded and drops the object;
            // IsEnabled stays as it is, so attaching again subscribes again.
            IsEnabledChanged(false);
            base.Detach(associatedObject);
        }

        #endregion

        #region IsEnabled property

        /// <summary>
        /// Defaults to false, so an Action stays silent until it is enabled, unlike ComputedValue,
        /// which starts enabled.
        /// </summary>
        bool _backingIsEnabled;

        private void IsEnabledChanged(bool isEnabled)
        {
            // While detached, changing IsEnabled only stores the flag; the next Attach subscribes
            // if it is true.
            if(AssociatedObject != null)
            {
                if(!isEnabled)
                {
                    if(_eventHandler != null)
                    {
                        _eventHandler.Dispose();
                        _eventHandler = null;
                    }
                }
                else
                {
                    // Event is the name of an event on the associated object, looked up by
                    // reflection when the subscription is made.
                    _eventHandler = Observable.FromEventPattern(AssociatedObject, Event)
                                            .Subscribe(_ =>
                                            {
                                                // Events are ignored while the queue is rolling back
                                                // rejected orders, and whenever no ServerID is set.
                                                if(!ServerActionQueue.Current.IsUndoing && !string.IsNullOrEmpty(ServerID))
                                                {
                                                    if(IsLocal)
                                                    {
                                                        // The focus service receives the action name and
                                                        // fills in ForwardToServer, UndoAction,
                                                        // PreServerAction and PostServerAction, which are
                                                        // read below.
                                                        LocalActionArgs args = new LocalActionArgs(Name);
                                                        FocusService.ExecuteLocalAction(args);

                                                        if(args.ForwardToServer)
                                                        {
                                                            // Raising the pending count before deferring keeps
                                                            // ServerActionQueue from starting an undo until this
                                                            // deferred send has run and lowered the count again.
                                                            ServerActionQueue.Current.AddPendingAction();
                                                            Server.Current.DeferAction(
                                                                () =>
                                                                {
                                                                    if(args.PreServerAction != null)
                                                                    {
                                                                        args.PreServerAction();
                                                                    }
                                                                    // Sent with deferred set to false, so it is posted
                                                                    // at once. The order carries the local undo
                                                                    // callback, and the associated object is counted as
                                                                    // pending only when NotifyServerPending is set and
                                                                    // the object implements IServerPending.
                                                                    ServerActionQueue.Current.SendAction(ServerActionOrder.Build(ServerID).UndoAction(args.UndoAction).ServerPending(NotifyServerPending ? AssociatedObject as IServerPending : null), false);
                                                                    if(args.PostServerAction != null)
                                                                    {
                                                                        args.PostServerAction();
                                                                    }
                                                                    ServerActionQueue.Current.RemovePendingAction();
                                                                }, 2);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The non-local path flips focus before queuing and
                                                        // uses a delay argument of 1, where the local path
                                                        // uses 2.
                                                        FocusService.FlipFocus();
                                                        ServerActionQueue.Current.AddPendingAction();
                                                        Server.Current.DeferAction(
                                                            () =>
                                                            {
                                                                // No undo callback is attached, so if the server
                                                                // rejects this order, undoing it does nothing.
                                                                ServerActionQueue.Current.SendAction(ServerActionOrder.Build(ServerID).ServerPending(NotifyServerPending ? AssociatedObject as IServerPending : null), false);
                                                                ServerActionQueue.Current.RemovePendingAction();
                                                            }, 1);
                                                    }
                                                }
                                            });
                }
            }
        }

        public bool IsEnabled
        {
            get { return _backingIsEnabled; }
            set
            {
                // Only a real change calls IsEnabledChanged, so setting true twice does not create
                // a second subscription.
                if(_backingIsEnabled != value)
                {
                    this._backingIsEnabled = value;
                    IsEnabledChanged(this._backingIsEnabled);
                }
            }
        }
        #endregion

        #region Name property

        ///<summary>Action name.</summary>
        public string Name { get; set; }

        #endregion

        #region ServerID property

        ///<summary>ID to send to server.</summary>
        public string ServerID { get; set; }

        #endregion

        #region NotifyServerPending property

        ///<summary>Asks <see cref="Action"/> to notify its associated object in case of pending action to server</summary>
        public bool NotifyServerPending { get; set; }

        #endregion

        /// <summary>
        /// Name of the associated object's event that fires this action.
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// Selects the local path, which asks the focus service before anything is sent.
        /// </summary>
        public bool IsLocal { get; set; }
    }
}
