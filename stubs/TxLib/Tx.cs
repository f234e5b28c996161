// Stand-in for the TxLib translation library (not served by the package registry): holds the texts
// of a plain XML dictionary (<translation><culture name="de"><text key="...">...</text></culture></translation>),
// looks them up for the current UI culture and fills {name} placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Unclassified.TxLib
{
    /// <summary>
    /// Translated texts by culture name and key.
    /// </summary>
    public static class Tx
    {
        private static readonly Regex PlaceholderRegex = new Regex(@"\{([^{}]+)\}");

        private static readonly object _lockObject = new object();

        /// <summary>
        /// Texts per culture name, in the order the cultures were first loaded.
        /// </summary>
        private static readonly List<KeyValuePair<string, Dictionary<string, string>>> _cultures =
            new List<KeyValuePair<string, Dictionary<string, string>>>();

        /// <summary>
        /// Raised after a dictionary was loaded or the culture was changed.
        /// </summary>
        public static event EventHandler DictionaryChanged;

        /// <summary>
        /// The cultures present in the loaded data.
        /// </summary>
        public static CultureInfo[] AvailableCultures
        {
            get
            {
                lock (_lockObject)
                {
                    return _cultures.Select(c => CultureInfo.GetCultureInfo(c.Key)).ToArray();
                }
            }
        }

        /// <summary>
        /// The IETF language tag of the current thread's UI culture, e.g. "de-DE" or "de".
        /// </summary>
        public static string CurrentThreadLanguage => Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;

        /// <summary>
        /// Sets the culture and UI culture of the current thread and raises <see cref="DictionaryChanged"/>.
        /// </summary>
        public static void SetCulture(string culture)
        {
            var cultureInfo = CultureInfo.GetCultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            DictionaryChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the cultures and texts of a dictionary, adding to or replacing texts already loaded,
        /// and raises <see cref="DictionaryChanged"/>. The stream is left open.
        /// </summary>
        public static void LoadFromStream(Stream stream)
        {
            var document = XDocument.Load(stream);
            lock (_lockObject)
            {
                foreach (var cultureElement in document.Root.Elements("culture"))
                {
                    var name = (string)cultureElement.Attribute("name");
                    var texts = _cultures.FirstOrDefault(c => string.Equals(c.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                    if (texts == null)
                    {
                        texts = new Dictionary<string, string>();
                        _cultures.Add(new KeyValuePair<string, Dictionary<string, string>>(name, texts));
                    }

                    foreach (var textElement in cultureElement.Elements("text"))
                    {
                        texts[(string)textElement.Attribute("key")] = textElement.Value;
                    }
                }
            }

            DictionaryChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the text of <paramref name="key"/>, or "[key]" if no culture has it.
        /// </summary>
        public static string T(string key)
        {
            return Lookup(key) ?? $"[{key}]";
        }

        /// <summary>
        /// Returns the text of <paramref name="key"/> with its {name} placeholders filled from
        /// name/value pairs (name, value, name, value, ...).
        /// </summary>
        public static string T(string key, params string[] nameValuePairs)
        {
            var data = new Dictionary<string, string>();
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                data[nameValuePairs[i]] = nameValuePairs[i + 1];
            }

            return T(key, data);
        }

        /// <summary>
        /// Returns the text of <paramref name="key"/> with its {name} placeholders filled from
        /// <paramref name="data"/>; unknown placeholders stay as they are.
        /// </summary>
        public static string T(string key, Dictionary<string, string> data)
        {
            var text = Lookup(key);
            if (text == null)
            {
                return $"[{key}]";
            }

            return PlaceholderRegex.Replace(text, match =>
                data.TryGetValue(match.Groups[1].Value, out var value) ? value ?? string.Empty : match.Value);
        }

        /// <summary>
        /// Looks the key up in the current UI culture, then its neutral culture, then the first
        /// loaded culture; null if none has it.
        /// </summary>
        private static string Lookup(string key)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            var names = new[] { culture.Name, culture.IsNeutralCulture ? culture.Name : culture.Parent.Name };
            lock (_lockObject)
            {
                foreach (var name in names)
                {
                    var texts = _cultures.FirstOrDefault(c => string.Equals(c.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                    if (texts != null && texts.TryGetValue(key, out var text))
                    {
                        return text;
                    }
                }

                if (_cultures.Count > 0 && _cultures[0].Value.TryGetValue(key, out var fallback))
                {
                    return fallback;
                }
            }

            return null;
        }
    }
}
