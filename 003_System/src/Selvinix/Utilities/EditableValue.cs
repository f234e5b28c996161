using System.Collections.Generic;

namespace Selvinix.Utilities
{
    /// <summary>
    /// Ein bearbeitbarer Wert, der sich seinen Ursprungswert merkt.
    /// </summary>
    public class EditableValue<T> : ObservableObject, ICanHaveChanges
    {
        private T _originalValue;
        private T _value;

        /// <summary>
        /// Der Ursprungswert; solange nichts geändert ist, folgt ihm der aktuelle Wert.
        /// </summary>
        public T OriginalValue
        {
            get { return _originalValue; }
            set
            {
                bool hadChanges = HasChanges;
                _originalValue = value;
                if (!hadChanges)
                    _value = value;
                OnPropertyChanged(nameof(OriginalValue));
                OnPropertyChanged(nameof(Value));
                NotifyHasChanges(hadChanges);
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                bool hadChanges = HasChanges;
                if (SetProperty(ref _value, value))
                    NotifyHasChanges(hadChanges);
            }
        }

        public bool HasChanges => !EqualityComparer<T>.Default.Equals(_originalValue, _value);

        /// <summary>
        /// Macht den aktuellen Wert zum neuen Ursprungswert.
        /// </summary>
        public void ApplyChanges()
        {
            OriginalValue = _value;
        }

        /// <summary>
        /// Setzt den aktuellen Wert auf den Ursprungswert zurück.
        /// </summary>
        public void Revert()
        {
            Value = _originalValue;
        }

        public static implicit operator T(EditableValue<T> editableValue)
        {
            return editableValue._value;
        }

        private void NotifyHasChanges(bool hadChanges)
        {
            if (hadChanges != HasChanges)
                OnPropertyChanged(nameof(HasChanges));
        }
    }
}
