using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window showing the device configuration and editing the sensor count of each circuit (ConfigurationWindowViewModel).
    /// </summary>
    public partial class ConfigurationWindow : Window
    {
        public ConfigurationWindow()
        {
            InitializeComponent();
        }
    }
}
