using System.ComponentModel;
using System.Windows.Controls;

namespace Selvinix.Controls
{
    /// <summary>
    /// A user control that reports changes of its properties through <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public class BaseUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property of the control has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property; null or an empty name
        /// means that all properties have changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
