/*
 * Implements ICommand by forwarding Execute to the ExecuteCalled event and CanExecute to a
 * settable flag that starts true.
 */
using System;
using System.Windows.Input;
namespace BELSATEC.Components.DownloadWindow
{
    public class Command : ICommand
    {
        /// <summary>
        /// Passed as the sender of both events in place of the command, so handlers see the owner
        /// given here, for example a File. It is null when none is given.
        /// </summary>
        private object _token;

        public Command(object token = null)
        {
            this._token = token;
            this.CanExecuteFlag = true;
        }

        public event EventHandler ExecuteCalled;

        private bool _canExecute;
        public bool CanExecuteFlag
        {
            get
            {
                return this._canExecute;
            }
            set
            {
                // CanExecuteChanged is raised only on a real change of the flag.
                if (this._canExecute != value)
                {
                    this._canExecute = value;
                    if (this.CanExecuteChanged != null)
                        this.CanExecuteChanged(this._token, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return this.CanExecuteFlag;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The parameter is ignored, and with no handler attached nothing happens.
        /// </summary>
        public void Execute(object parameter)
        {
            if (this.ExecuteCalled != null)
                this.ExecuteCalled(this._token, EventArgs.Empty);
        }
    }
}
