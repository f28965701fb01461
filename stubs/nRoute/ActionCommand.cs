// Stand-in for nRoute's ActionCommand and ActionCommand<T>: ICommands that run a delegate.
using System;
using System.Windows.Input;

namespace nRoute.Components
{
    public class ActionCommand : ICommand
    {
        readonly Action _execute;
        readonly Func<bool> _canExecute;

        public ActionCommand(Action execute) : this(execute, null)
        {
        }

        public ActionCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }
    }

    public class ActionCommand<T> : ICommand
    {
        readonly Action<T> _execute;

        public ActionCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
