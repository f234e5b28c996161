using System;
using System.Windows.Input;

namespace Selvinix.Utilities
{
    /// <summary>
    /// A command that forwards to delegates. WPF asks <see cref="CanExecute"/> again whenever the
    /// <see cref="CommandManager"/> suggests a requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Creates a command that runs <paramref name="execute"/>; without
        /// <paramref name="canExecute"/> it can always execute.
        /// </summary>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised when <see cref="CommandManager.RequerySuggested"/> is raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Returns whether the command can run with <paramref name="parameter"/>.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Runs the command with <paramref name="parameter"/>; it does not ask
        /// <see cref="CanExecute"/> first.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
