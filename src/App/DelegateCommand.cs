using System;
using System.Windows.Input;

namespace Obledex.CodeScanner
{
    class DelegateCommand : ICommand
    {
        private readonly Action myAction;

        public DelegateCommand(Action action)
        {
            myAction = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            myAction.Invoke();
        }
    }


    class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> myAction;

        public DelegateCommand(Action<T> action)
        {
            myAction = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return parameter is T;
        }

        public void Execute(object parameter)
        {
            myAction.Invoke((T)parameter);
        }
    }
}
