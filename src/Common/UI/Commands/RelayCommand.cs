/*
 * Wraps a delegate as a WPF command that can always run.
 */
using System;
using System.Windows.Input;

namespace RalveZo.Common.UI.Commands
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Ties to CommandManager.RequerySuggested so WPF asks CanExecute again on its own
        /// triggers, though the answer is always true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }
}
