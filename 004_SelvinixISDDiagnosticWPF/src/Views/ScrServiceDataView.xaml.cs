using System.Windows.Controls;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// The tab of the safety relay (SCR) service data.
    /// </summary>
    public partial class ScrServiceDataView : UserControl
    {
        public ScrServiceDataView()
        {
            InitializeComponent();
        }
    }
}
