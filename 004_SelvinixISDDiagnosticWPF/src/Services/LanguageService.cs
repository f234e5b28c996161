/*
 * Exposes the Tx localization library's cultures as Language items and lets bindings read and set
 * the thread language. The constructor hooks Tx.DictionaryChanged so that any change there raises
 * PropertyChanged for CurrentLanguage. The setter switches Tx to the chosen culture, so bound
 * views refresh either way.
 */
using Selvinix.ISD.Diagnostic.WPF.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.Services
{
    internal class LanguageService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public LanguageService() => Tx.DictionaryChanged += (sender, e) => OnPropertyChanged(nameof(CurrentLanguage));

        /// <summary>
        /// en-US is appended to whatever cultures Tx reports, and the entries are then ordered by
        /// culture name, e.g. de-DE, en-US, fr-FR.
        /// </summary>
        public IEnumerable<Language> GetLanguages() => Tx.AvailableCultures
                                                         .Select(culture => new Language { Culture = culture })
                                                         .Concat(new[]
                                                              {
                                                                  new Language() {Culture = CultureInfo.GetCultureInfoByIetfLanguageTag("en-US")}
                                                              })
                                                         .OrderBy(l => l.Culture.Name) // diese Zeile sortiert die Sprachmenueitems alphabetisch
                                                         .ToArray();

        public Language CurrentLanguage
        {
            // Each read wraps Tx.CurrentThreadLanguage in a new Language, so the getter never
            // returns the instance that was set.
            get { return new Language { Culture = CultureInfo.GetCultureInfoByIetfLanguageTag(Tx.CurrentThreadLanguage) }; }
            set
            {
                if (CurrentLanguage == value)
                {
                    return;
                }

                // A null value changes nothing and raises no event.
                if (value != null)
                {
                    Tx.SetCulture(value.Culture.Name);
                    OnPropertyChanged();
                }
            }
        }
    }
}
