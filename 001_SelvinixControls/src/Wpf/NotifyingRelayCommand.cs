using System;
using System.ComponentModel;

namespace Selvinix.Utilities
{
    /// <summary>
    /// A <see cref="RelayCommand"/> with a caption that reports its changes.
    /// </summary>
    public class NotifyingRelayCommand : RelayCommand, INotifyPropertyChanged
    {
        string _text;

        /// <summary>
        /// Creates a command that runs <paramref name="execute"/>; without
        /// <paramref name="canExecute"/> it can always execute.
        /// </summary>
        public NotifyingRelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }

        /// <summary>
        /// Raised when <see cref="Text"/> has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caption of the command, e.g. for the button that runs it.
        /// </summary>
        public string Text
        {
            get => _text;

            set
            {
                if (_text == value)
                {
                    return;
                }

                _text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
