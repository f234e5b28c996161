using System;

namespace Selvinix.Utilities.Attributes
{
    /// <summary>
    /// Gibt einem Feld den Schlüssel seines lokalisierten Anzeigetexts und den Provider, der ihn liefert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayTextAttribute : Attribute
    {
        public DisplayTextAttribute(string key, Type providerType)
        {
            Key = key;
            ProviderType = providerType;
        }

        public string Key { get; }

        public Type ProviderType { get; }
    }
}
