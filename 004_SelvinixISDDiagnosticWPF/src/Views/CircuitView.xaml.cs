using System.Windows.Controls;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// The tab of a circuit: its texts, sensors, the selected sensor and the charts.
    /// </summary>
    public partial class CircuitView : UserControl
    {
        public CircuitView()
        {
            InitializeComponent();
        }
    }
}
