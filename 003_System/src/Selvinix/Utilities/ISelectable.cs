namespace Selvinix.Utilities
{
    /// <summary>
    /// Ein auswählbares Objekt.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
