// Stand-in for Prism 4's DelegateCommand<T> (Prism 4 is served by no package registry).
using System;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, parameter => true)
        {
        }

        /// <summary>
        /// Null delegates are accepted here, unlike Prism 4, which throws ArgumentNullException. A
        /// null shows up only later, when the command is executed or queried.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod(parameter);
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute((T)parameter);
        }

        /// <summary>
        /// Raises CanExecuteChanged on the UI dispatcher: view models call this from worker threads.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => handler(this, EventArgs.Empty)));
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
