// Stand-in for Prism 4's CompositeCommand (Prism 4 is served by no package registry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// Executes every registered command; it can execute when there is one and all of them can.
    /// Prism's activity monitoring of the registered commands is not modelled.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        private readonly List<ICommand> _registeredCommands = new List<ICommand>();

        public CompositeCommand() : this(false)
        {
        }

        public CompositeCommand(bool monitorCommandActivity)
        {
        }

        public event EventHandler CanExecuteChanged;

        public void RegisterCommand(ICommand command)
        {
            _registeredCommands.Add(command);
            command.CanExecuteChanged += (sender, e) => OnCanExecuteChanged();
            OnCanExecuteChanged();
        }

        public bool CanExecute(object parameter)
        {
            return _registeredCommands.Count > 0 && _registeredCommands.All(command => command.CanExecute(parameter));
        }

        public void Execute(object parameter)
        {
            foreach (var command in _registeredCommands.ToList())
            {
                command.Execute(parameter);
            }
        }

        private void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
