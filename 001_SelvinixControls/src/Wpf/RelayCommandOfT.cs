using System;
using System.Windows.Input;

namespace Selvinix.Utilities
{
    /// <summary>
    /// A command that forwards to delegates taking a parameter of type <typeparamref name="T"/>; a
    /// null parameter is passed on as the default of <typeparamref name="T"/>.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        /// <summary>
        /// Creates a command that runs <paramref name="execute"/>; without
        /// <paramref name="canExecute"/> it can always execute.
        /// </summary>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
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
        /// Returns whether the command can run with <paramref name="parameter"/> (null or a
        /// <typeparamref name="T"/>).
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        /// <summary>
        /// Runs the command with <paramref name="parameter"/> (null or a <typeparamref name="T"/>);
        /// it does not ask <see cref="CanExecute"/> first.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(Cast(parameter));
        }

        static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T) parameter;
        }
    }
}
