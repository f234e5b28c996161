using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window listing the error log and the live SRF and SCR errors (ErrorDataWindowViewModel).
    /// </summary>
    public partial class ErrorDataWindow : Window
    {
        public ErrorDataWindow()
        {
            InitializeComponent();
        }
    }
}
