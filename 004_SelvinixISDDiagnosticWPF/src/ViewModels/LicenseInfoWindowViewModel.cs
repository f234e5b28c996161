using Selvinix.Utilities;
using System;
using System.IO;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// View model of the license info windows.
    /// </summary>
    internal class LicenseInfoWindowViewModel : BaseViewModel
    {
        #region Private Fields

        readonly Lazy<string> _licenseInfoText;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfoWindowViewModel"/> class.
        /// </summary>
        public LicenseInfoWindowViewModel()
        {
            // The embedded licence text is read only on the first access of Text and then cached
            // for the life of the view model.
            _licenseInfoText = new Lazy<string>(() => 
            {
                // The resource name must exactly match the assembly's default namespace followed
                // by the file name, or no stream is returned.
                using (Stream resourceStream = this.GetType().Assembly.GetManifestResourceStream("Selvinix.ISD.Diagnostic.WPF.3rdPartyLicenses.txt"))
                {
                    using (var reader = new StreamReader(resourceStream)) 
                    {
                        return reader.ReadToEnd();
                    }
                }
            });

            // Set the window title
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.LicenseInfoWindowViewModel.Title");

            // Update dynamic strings when dictionary is changed.
            Tx.DictionaryChanged += (sender, e) =>
            {
                // Only the title follows a dictionary change. The licence text is not re-read.
                Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.LicenseInfoWindowViewModel.Title");
            };
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Text of license infos
        /// </summary>
        public string Text
        {
            get { return _licenseInfoText.Value; }
        }

        #endregion Public Properties
    }
}
