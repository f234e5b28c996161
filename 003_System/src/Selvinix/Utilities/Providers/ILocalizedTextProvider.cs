namespace Selvinix.Utilities.Providers
{
    /// <summary>
    /// Liefert lokalisierte Texte zu Schlüsseln.
    /// </summary>
    public interface ILocalizedTextProvider
    {
        string GetLocalizedText(string key);
    }
}
