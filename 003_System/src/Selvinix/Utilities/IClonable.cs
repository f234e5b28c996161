namespace Selvinix.Utilities
{
    /// <summary>
    /// Ein Objekt, das sich kopieren kann.
    /// </summary>
    public interface IClonable
    {
        object Clone();
    }

    /// <summary>
    /// Ein Objekt, das sich typisiert kopieren kann.
    /// </summary>
    public interface IClonable<T> : IClonable
    {
        new T Clone();
    }
}
