using System;
using Selvinix.Utilities.Providers;

namespace Selvinix.Utilities.Attributes
{
    /// <summary>
    /// Gibt einem Feld einen lokalisierten Anzeigetext, den der angegebene Provider liefert.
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

        /// <summary>
        /// Liefert den Text vom Provider, der auch intern sein darf.
        /// </summary>
        public string GetText()
        {
            var provider = (ILocalizedTextProvider)Activator.CreateInstance(ProviderType, nonPublic: true);
            return provider.GetLocalizedText(Key);
        }
    }
}
