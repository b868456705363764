/*
 * Adapts delegates to WPF ICommand: Execute runs the action, and CanExecute asks the optional
 * predicate and treats a missing one as always enabled.
 */
using System;
using System.Windows.Input;

namespace PstSplit.Core
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) =>
            _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribers are attached to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute after input without this class raising anything.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
