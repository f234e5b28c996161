using System.Windows;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels;
using Selvinix.Utilities.Services;
using Unity;

namespace Selvinix.ISD.Diagnostic.WPF.Views
{
    /// <summary>
    /// A main window: the master or a detached window holding circuits moved out of another one.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the circuit of the tab into a new main window of its own. It leaves this window
        /// first, so its tab is gone before the new window shows it.
        /// </summary>
        private void MoveCircuitToOwnWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is CircuitViewModel circuit) || !(DataContext is MainWindowViewModel viewModel))
            {
                return;
            }

            var container = ((App)Application.Current).Container;
            var dialogService = container.Resolve<IDialogService>();

            viewModel.MachineInfoViewModel.Circuits.Remove(circuit);

            var detachedViewModel = new MainWindowViewModel(dialogService, container.Resolve<ICommunicationService>(), container, circuit);

            dialogService.ShowWindow(detachedViewModel);
        }
    }
}
