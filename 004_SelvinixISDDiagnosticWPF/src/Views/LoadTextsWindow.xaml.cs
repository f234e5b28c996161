using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window loading circuit and sensor texts from a file (LoadTextsWindowViewModel).
    /// </summary>
    public partial class LoadTextsWindow : Window
    {
        public LoadTextsWindow()
        {
            InitializeComponent();
        }
    }
}
