namespace Selvinix.Utilities
{
    /// <summary>
    /// Hält einen Wert, über den eine aufgerufene Methode ein Ergebnis zurückgeben kann.
    /// </summary>
    public class Wrapper<T>
    {
        public T Value { get; set; }
    }
}
