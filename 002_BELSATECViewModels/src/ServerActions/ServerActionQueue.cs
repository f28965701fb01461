/*
 * A lazily created singleton that collects server orders. When Server raises DataCollecting, it
 * joins them into the "l" data item, moves them to a to-validate list and waits for the next
 * ValidatedServerActions. Orders beyond the validated count are treated as rejected: IsUndoing is
 * set, UnvalidatedServerActions is raised, and once the pending-action count is zero, those orders
 * and any still unsent are undone newest first. While IsUndoing is true, posting and collecting
 * are suppressed and Action ignores its events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using BELSATEC.Core;

namespace BELSATEC.ViewModels.ServerActions
{
    public class ServerActionQueue
    {
        /// <summary>
        /// Carries how many orders of the last batch the server did not validate.
        /// </summary>
        public class UnvalidatedServerActionsEventArgs : EventArgs
        {
            int _count;

            public UnvalidatedServerActionsEventArgs(int count)
            {
                this._count = count;
            }

            public int Count
            {
                get { return _count; }
            }
        }

        public delegate void UnvalidatedServerActionsEventHandler(Object sender, UnvalidatedServerActionsEventArgs e);

        /// <summary>
        /// Orders waiting for the next DataCollecting.
        /// </summary>
        List<ServerActionOrder> _toSendActions;
        /// <summary>
        /// The batch already handed to the server and awaiting ValidatedServerActions.
        /// </summary>
        List<ServerActionOrder> _toValidateActions;
        /// <summary>
        /// Rejected orders held until the undo can run.
        /// </summary>
        List<ServerActionOrder> _toUnvalidateActions;

        public void SendAction(ServerActionOrder action, bool deferred = false)
        {
            if (_toSendActions == null)
            {
                _toSendActions = new List<ServerActionOrder>();
            }
            // A deferred order with the same ServerID as the last queued one replaces it instead
            // of adding a new one. For example, typing into one field sends one order, not one per
            // keystroke. The replacement does not call NotifyServerStart, so the count raised for
            // the first order is not raised again.
            if (deferred && _toSendActions.Count > 0 && _toSendActions.Last().ServerID == action.ServerID)
            {
                _toSendActions[_toSendActions.Count - 1] = action;
            }
            else
            {
                _toSendActions.Add(action);
                action.NotifyServerStart();
            }

            if (!deferred)
            {
                // Non-deferred orders post straight away; deferred ones wait for some later
                // PostData or send.
                PostData();
            }
        }

        public void PostData()
        {
            // Posting is skipped while undoing, so orders queued then stay in _toSendActions.
            if (!IsUndoing)
            {
                Server.Current.PostData();
            }
        }

        public void AddPendingAction()
        {
            PendingActions++;
        }

        public void RemovePendingAction()
        {
            // Never goes below zero, so an extra Remove does nothing.
            if (PendingActions > 0)
            {
                PendingActions--;
            }
        }

        #region Reset event
        public event EventHandler Reset;
        #endregion

        #region IsUndoing property

        ///<summary>Gets a value indicating whether server actions are under undoing.</summary>
        public bool IsUndoing { get; private set; }

        #endregion

        #region UnvalidatedServerActions event

        public event UnvalidatedServerActionsEventHandler UnvalidatedServerActions;

        #endregion

        #region Singleton
        static ServerActionQueue _serverActionQueue;
        public static ServerActionQueue Current
        {
            get { return _serverActionQueue ?? (_serverActionQueue = new ServerActionQueue()); }
        }

        private ServerActionQueue()
        {
            // The constructor subscribes to Server.Current, so the server must exist the first
            // time Current is read.
            SetUpDataCollecting();
        }
        #endregion

        #region Data collecting management

        private void SetUpDataCollecting()
        {
            // Nothing is added to the request while undoing or when no order has been queued since
            // the last batch.
            Observable.FromEventPattern<Server.DataCollectingArgs>(Server.Current, "DataCollecting")
                .Where(_ => !this.IsUndoing && _toSendActions != null)
                .Subscribe(args =>
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (ServerActionOrder action in _toSendActions)
                    {
                        // Orders are joined with '|', for example "a" and "b/1" give "a|b/1";
                        // ServerActionOrder escapes any '|' inside values.
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append('|');
                        }
                        stringBuilder.Append(action.ServerValue);
                    }
                    args.EventArgs.AddData("l", stringBuilder.ToString());

                    // Handed over by reference; ResetToSendActions then sets _toSendActions to
                    // null, so orders sent afterwards start a new list.
                    _toValidateActions = _toSendActions;

                    ResetToSendActions();

                    // Take(1) handles only the next validation reply and then ends this
                    // subscription; each batch adds its own.
                    Observable.FromEventPattern<Server.ValidatedServerActionsArgs>(Server.Current, "ValidatedServerActions")
                        .Take(1)
                        .Subscribe((validatedArgs) =>
                        {
                             foreach (ServerActionOrder action in _toValidateActions)
                            {
                                // Every order in the batch has its pending count lowered, whether
                                // it was validated or not.
                                action.NotifyServerStop();
                            }
                            // The first Count orders are taken as accepted and removed. With 3
                            // sent and Count 1, 2 remain as rejected, and a Count above the list
                            // size is clamped.
                            _toValidateActions.RemoveRange(0, Math.Min(_toValidateActions.Count, validatedArgs.EventArgs.Count));
                            if (_toValidateActions.Count > 0)
                            {
                                 IsUndoing = true;


                                 if (UnvalidatedServerActions != null)
                                {
                                    UnvalidatedServerActions(this, new ServerActionQueue.UnvalidatedServerActionsEventArgs(_toValidateActions.Count));
                                }
                                _toUnvalidateActions = _toValidateActions;

                                // With actions still pending, the undo is left to the
                                // PendingActions setter, which schedules it when the count reaches
                                // zero.
                                if (PendingActions == 0)
                                {
                                    UndoInvalidatedActions();
                                }
                            }
                            // Only this field is cleared; the rejected orders are still referenced
                            // by _toUnvalidateActions.
                            _toValidateActions = null;
                        });
                });

        }

        int _backingPendingActions;
        int PendingActions
        {
            get { return _backingPendingActions; }
            set
            {
                // Assigns and then tests: dropping to zero while undoing defers
                // UndoInvalidatedActions with a delay argument of 1, after the pending sends have
                // run.
                if ((_backingPendingActions = value) == 0 && IsUndoing)
                {
                    Server.Current.DeferAction(() => UndoInvalidatedActions(), 1);
                }
            }
        }

        private void UndoInvalidatedActions()
        {
            // Orders queued during the undo were never posted; their counts are released and they
            // are rolled back with the rejected ones.
            if (_toSendActions != null)
            {
                foreach (ServerActionOrder action in _toSendActions)
                {
                    action.NotifyServerStop();
                }
                _toUnvalidateActions.AddRange(_toSendActions);
                ResetToSendActions();
            }
            // Reversed so the newest change is undone first and earlier state comes back in order.
            foreach (ServerActionOrder action in _toUnvalidateActions.Reverse<ServerActionOrder>())
            {
                action.Undo();
             }
            _toUnvalidateActions = null;
            // Clearing the flag lets collecting, posting and Action event handling resume.
            IsUndoing = false;
        }

        private void ResetToSendActions()
        {
            _toSendActions = null;
            // Reset fires each time the outgoing list is emptied, both after a batch is collected
            // and after an undo.
            if (Reset != null)
            {
                Reset(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
