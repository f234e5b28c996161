using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window choosing the circuits whose texts are saved to a file (SaveTextsWindowViewModel).
    /// </summary>
    public partial class SaveTextsWindow : Window
    {
        public SaveTextsWindow()
        {
            InitializeComponent();
        }
    }
}
