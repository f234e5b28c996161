using System.Windows;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// Window listing the teach-in records read from the controller (TeachDataWindowViewModel).
    /// </summary>
    public partial class TeachDataWindow : Window
    {
        public TeachDataWindow()
        {
            InitializeComponent();
        }
    }
}
