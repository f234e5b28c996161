/*
 * Mirrors a language service for a view: it keeps a list of the offered languages and exposes the
 * service's current language as a two-way selected language. Changes made through the view or
 * directly on the service both end up as a SelectedLanguage notification.
 */
using Selvinix.ISD.Diagnostic.WPF.Models;
using Selvinix.ISD.Diagnostic.WPF.Services;
using Selvinix.Utilities;
using System;
using System.Collections.Generic;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class LanguageSelectionViewModel : BaseViewModel
    {
        #region Public Constructors

        public LanguageSelectionViewModel(LanguageService languageService)
        {
            LanguageService = languageService ?? throw new ArgumentNullException(nameof(languageService));


            // Queried once and stored; this property is never refreshed afterwards.
            AvailableLanguages = languageService.GetLanguages();

            //Propagate CurrentLanguage changes to user interace when language was changed
            languageService.PropertyChanged += (sender, e) =>
            {
                // Only CurrentLanguage changes are relayed; other service notifications are
                // ignored.
                if (e.PropertyName == nameof(LanguageService.CurrentLanguage))
                    OnPropertyChanged(nameof(SelectedLanguage));
            };
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// All available languages
        /// </summary>
        public IEnumerable<Language> AvailableLanguages { get; }

        /// <summary>
        /// Selected Language
        /// Can be used for view
        /// </summary>
        public Language SelectedLanguage 
        {
            get { return LanguageService.CurrentLanguage; }
            set
            {
                // Assigning the language that is already current does nothing, so nothing is
                // written to the service and no notification is raised.
                if (SelectedLanguage != value)
                {
                    LanguageService.CurrentLanguage = value;
                    // Raised here too, so the view updates without relying on the service's own
                    // notification.
                    OnPropertyChanged(nameof(SelectedLanguage));
                }
            }
        }
        
        /// <summary>
        /// Language Service
        /// Can be used for view
        /// </summary>
        public LanguageService LanguageService { get; }

        #endregion Public Properties
    }
}
