using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Selvinix.Utilities
{
    /// <summary>
    /// Basis für Objekte, die Eigenschaftsänderungen melden.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Meldet die Änderung der Eigenschaft; null meldet alle Eigenschaften.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Setzt das Feld und meldet die Änderung, wenn sich der Wert geändert hat.
        /// </summary>
        /// <returns>true, wenn sich der Wert geändert hat.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
