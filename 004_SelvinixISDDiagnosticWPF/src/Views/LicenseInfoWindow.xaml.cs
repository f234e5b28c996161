using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Dialog showing the third-party licence notices (LicenseInfoWindowViewModel).
    /// </summary>
    public partial class LicenseInfoWindow : Window
    {
        public LicenseInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model has no close command, so the window closes itself.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
