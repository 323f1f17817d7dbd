/*
 * Adapts delegates to WPF's ICommand: Execute passes the parameter to the action, and CanExecute
 * is true when no predicate was supplied, otherwise it returns whatever the predicate returns.
 */
using System.Windows.Input;

namespace UserManager.ViewModel
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object?> _execute;
        private readonly Predicate<object?>? _canExecute;

        /// <summary>
        /// The one-argument form supplies no predicate, so the command is always enabled.
        /// </summary>
        public RelayCommand(Action<object?> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        // WPF re-queries the commands itself (only a binding subscribes)
        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object? parameter) => _execute(parameter);
    }
}
