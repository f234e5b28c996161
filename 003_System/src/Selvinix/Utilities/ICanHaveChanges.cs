namespace Selvinix.Utilities
{
    /// <summary>
    /// Ein Wert, der ungespeicherte Änderungen haben kann.
    /// </summary>
    public interface ICanHaveChanges
    {
        bool HasChanges { get; }
    }
}
