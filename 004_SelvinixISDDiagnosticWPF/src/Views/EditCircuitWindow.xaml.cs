using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window for editing a circuit's texts and the names and positions of its sensors (EditCircuitViewModel).
    /// </summary>
    public partial class EditCircuitWindow : Window
    {
        public EditCircuitWindow()
        {
            InitializeComponent();
        }
    }
}
