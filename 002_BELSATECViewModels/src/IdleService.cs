/*
 * Stores an idle Timeout value with change notification and exposes IdleCommand, which raises the
 * Idle event when executed; this class itself does no timing.
 */
using System;
using System.Windows.Input;
using BELSATEC.Core;
using nRoute.Components;

namespace BELSATEC.ViewModels
{
    public class IdleService : ViewModel
    {
        public const String TimeoutPropertyName = "Timeout";

        private Int32 _backingTimeout = 0;

        public IdleService ()
        {
            SetUpIdleCommand();
        }

        public Int32 Timeout
        {
            get { return _backingTimeout; }
            set { CheckForPropertyChange(TimeoutPropertyName, ref _backingTimeout, value); }
        }

        public ICommand IdleCommand { get; private set; }
        public event EventHandler Idle;

        private void SetUpIdleCommand ()
        {
            IdleCommand = new ActionCommand(delegate()
            {
                // Raising is skipped when no handler is subscribed.
                if (Idle != null)
                    Idle(this, EventArgs.Empty);
            });
        }
    }
}
