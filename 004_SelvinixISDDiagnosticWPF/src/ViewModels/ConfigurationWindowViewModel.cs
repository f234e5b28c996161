/*
 * Backs a configuration dialog that loads the device configuration when its view loads, shows each
 * circuit length as an editable row, and writes changed lengths back on OK. ReadConfigurationAsync
 * fills Configuration and CircuitLengths. OK compares the rows with the loaded Configuration and
 * writes only when they differ, then reads the configuration back to check the write before
 * closing. IsBusy is set during both operations, and the commands test it together with
 * Configuration, so OK stays disabled while loading and after a failed read. Focus, close and
 * closed requests are passed on only as events.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class ConfigurationWindowViewModel :
        BaseViewModel,
        ICanBeFocussed,
        ICanCloseViews,
        IWantToBeNotifiedWhenMyViewHasBeenLoaded,
        IWantToBeNotifiedWhenMyViewHasBeenClosed
    {
        #region fields

        /// <summary>
        /// Backing field for Configuration; it is null before the first read and again after a
        /// failed read.
        /// </summary>
        private Configuration _configuration;

        #endregion


        #region constructors

        public ConfigurationWindowViewModel(ConfigurationService configurationService, ISimpleDialogService dialogService)
        {
            ConfigurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Both commands are gated on IsBusy, so neither OK nor Cancel can run while a read or
            // write is pending.
            OKCommand = new RelayCommand(OK, CanOK);
            CancelCommand = new RelayCommand(Cancel, CanCancel);
        }

        #endregion


        #region interfaces

        /// <summary>
        /// The read catches and reports its own exceptions, so the void-returning interface method
        /// can start it without observing a result.
        /// </summary>
        async void IWantToBeNotifiedWhenMyViewHasBeenLoaded.ViewLoaded() => await ReadConfigurationAsync();

        void IWantToBeNotifiedWhenMyViewHasBeenClosed.ViewClosed() => OnClosed();

        #endregion


        #region methods

        public void Focus() => OnFocusRequested();

        public void Close() => OnCloseRequested();


        protected async Task ReadConfigurationAsync()
        {
            IsBusy = true;

            try
            {
                var config = await ConfigurationService.GetConfigurationAsync();

                Configuration = config;

                // Clearing first keeps repeated loads from appending a second set of rows.
                CircuitLengths.Clear();
                // Walks the sequence by index; CircuitID is the zero-based position, so lengths
                // {3, 0, 5} become rows (0, 3), (1, 0) and (2, 5).
                for (var i = 0; config.CircuitLengths.Skip(i).Any(); i++)
                    CircuitLengths.Add(new CircuitLengthViewModel {
                        CircuitID = i,
                        Length = config.CircuitLengths.ElementAt(i)
                    });
            }
            catch (Exception ex)
            {
                this.Log(ex);

                await DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Configuration read error.Detailled Text",
                        "exceptionMessage", ex.ToDetailledString()),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Configuration read error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Configuration read error.Text"));

                // Dropping the configuration on failure disables OK through CanOK and raises
                // IsConfigurationNull.
                Configuration = null;
            }
            finally
            {
                // Runs on success and failure alike, so the commands are re-enabled either way.
                IsBusy = false;
            }
        }


        /// <summary>
        /// Relies on Configuration being non-null, which CanOK ensures before the command can run.
        /// </summary>
        private async void OK(object parameter)
        {
            // Row order matches CircuitID order, so index i of the array is the length for circuit
            // i.
            var newLengths = CircuitLengths.Select(circuitLength => circuitLength.Length).ToArray();

            // Unchanged lengths close the window without a write or a dialog.
            if (Configuration.CircuitLengths.SequenceEqual(newLengths))
            {
                Close();
                return;
            }

            IsBusy = true;

            try
            {
                await ConfigurationService.WriteCircuitLengthsAsync(newLengths);

                // Reading back and comparing catches a write that the service accepted but did not
                // apply; the mismatch is thrown so it takes the same error path as a failed write.
                var config = await ConfigurationService.GetConfigurationAsync();
                if (!config.CircuitLengths.SequenceEqual(newLengths))
                    throw new Exception(Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Incorrect write error.Text"));

                await DialogService.ShowInfoAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Info Messages.Configuration write success.Detailled Text"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Info Messages.Configuration write success.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Info Messages.Configuration write success.Text"));

                // The window closes only after a verified write; on error it stays open with the
                // edited rows intact.
                Close();
            }
            catch (Exception ex)
            {
                this.Log(ex);

                await DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Write error.Detailled Text",
                        "exceptionMessage", ex.ToDetailledString()),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Write error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConfigurationWindowViewModel.Error Messages.Write error.Text"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanOK(object parameter) => !IsBusy && Configuration != null;


        private void Cancel(object parameter) => Close();

        private bool CanCancel(object parameter) => !IsBusy;

        #endregion


        #region events

        public event EventHandler FocusRequested;

        protected virtual void OnFocusRequested() => FocusRequested?.Invoke(this, EventArgs.Empty);


        public event EventHandler CloseRequested;

        protected void OnCloseRequested() => CloseRequested?.Invoke(this, EventArgs.Empty);


        public event EventHandler Closed;

        protected void OnClosed() => Closed?.Invoke(this, EventArgs.Empty);

        #endregion


        #region properties

        public Configuration Configuration {
            get => _configuration;
            private set {
                if (Equals(_configuration, value)) return;

                _configuration = value;
                // IsConfigurationNull is derived from Configuration, so it is raised alongside it.
                OnPropertyChanged(nameof(IsConfigurationNull));
                OnPropertyChanged(nameof(Configuration));
            }
        }
        public bool IsConfigurationNull => Configuration == null;
        public ObservableCollection<CircuitLengthViewModel> CircuitLengths { get; } = new ObservableCollection<CircuitLengthViewModel>();

        /// <summary>
        /// Exposes the per-circuit sensor limit as a byte for use as the upper bound of a row's
        /// length.
        /// </summary>
        public byte MaxCircuitLength => (byte)Bounds.MaximumSensorCountPerCircuit;


        public ICommand OKCommand { get; }

        public ICommand CancelCommand { get; }


        protected ConfigurationService ConfigurationService { get; }
        protected ISimpleDialogService DialogService { get; }

        #endregion
    }
}
