/*
 * Pairs a value with a selection flag; both properties raise change notifications only when an
 * assignment actually alters them, and the constructor's initial value raises none.
 */
namespace Selvinix.Utilities
{
    /// <summary>
    /// Ein Wert mit Auswahlzustand.
    /// </summary>
    public class Selectable<T> : ObservableObject, ISelectable
    {
        private bool _isSelected;
        private T _value;

        public Selectable()
        {
        }

        public Selectable(T value)
        {
            _value = value;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public T Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }
    }
}
