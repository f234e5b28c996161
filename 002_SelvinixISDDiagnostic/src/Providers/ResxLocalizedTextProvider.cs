using Selvinix.ISD.Core.Resources;
using System.Globalization;
using Selvinix.Utilities.Providers;

namespace Selvinix.ISD.Diagnostic.Providers
{
	/// <summary>
	/// Provides localized text from a .resx file.
	/// </summary>
	internal class ResxLocalizedTextProvider : ILocalizedTextProvider
	{
		public string GetLocalizedText(string key)
		{
			// Looks the key up in the current UI thread's culture, so results change when
			// CultureInfo.CurrentUICulture changes.
			return LibResources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
		}
	}
}
