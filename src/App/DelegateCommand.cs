/*
 * Adapts delegates to ICommand for XAML command bindings. The non-generic version can always
 * execute. The generic version can execute only when the parameter is a T, and passes the
 * parameter to the delegate cast to T.
 */
using System;
using System.Windows.Input;

namespace Obledex.CodeScanner
{
    class DelegateCommand : ICommand
    {
        private readonly Action action;

        public DelegateCommand(Action action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            action.Invoke();
        }
    }


    class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> action;

        public DelegateCommand(Action<T> action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // A null parameter gives false here, because `null is T` is false.
            return parameter is T;
        }

        public void Execute(object parameter)
        {
            action.Invoke((T)parameter);
        }
    }
}
