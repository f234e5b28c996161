using Selvinix.Utilities;
using System.Reflection;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// View model of the about window.
    /// </summary>
    internal class AboutWindowViewModel : BaseViewModel
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutWindowViewModel"/> class.
        /// </summary>
        public AboutWindowViewModel()
        {
            // Set the window title
            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.AboutWindowViewModel.Title");

            // Update dynamic strings when dictionary is changed.
            Tx.DictionaryChanged += (sender, e) =>
            {
                Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.AboutWindowViewModel.Title");
            };

            // The version of the currently executed assembly, as in the error report
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Name of the product.
        /// </summary>
        public string ProductName { get; } = "Northwind SDI Configuration Software";

        /// <summary>
        /// Version number of the program.
        /// </summary>
        public string Version { get; }

        #endregion Public Properties
    }
}
