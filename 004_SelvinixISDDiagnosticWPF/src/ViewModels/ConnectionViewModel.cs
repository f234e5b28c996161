/*
 * Presents an ICommunicationService to the connection controls: the port list, the selected port,
 * and a single connect/disconnect toggle command. Property changes from the service are moved to
 * the UI thread and raised again as this view model's own notifications, and command availability
 * is re-queried when the connection state or CanConnect changes. ConnectDisconnectButtonCommand
 * returns DisconnectCommand while connected and ConnectCommand otherwise, so a button bound to it
 * switches action and caption with the state. Connection failures are logged and reported in a
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    [DebuggerDisplay("IsConnected = {" + nameof(IsConnected) + "}")]
    internal class ConnectionViewModel :
        BaseViewModel
    {
        #region constructors

        public ConnectionViewModel(IDialogService dialogService, ICommunicationService communicationService)
        {
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));

            // Every value exposed here is read straight from the service; this handler is how the
            // service's changes reach the bindings.
            CommunicationService.PropertyChanged += CommunicationService_PropertyChanged;

            RefreshPortsCommand = new RelayCommand(RefreshPorts, CanRefreshPorts);
            // Connect is allowed only while disconnected and while the service reports CanConnect;
            // Text gives each command its localized caption for the toggle button.
            ConnectCommand = new NotifyingRelayCommand(p => Connect(), p => (!IsConnected && CommunicationService.CanConnect)) {
                Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.ConnectionViewModel.Commands.ConnectCommand.Text") };
            DisconnectCommand = new NotifyingRelayCommand(p => Disconnect(), p => IsConnected) {
                Text = Tx.T("SDI.Diagnostic.WPF:ViewModels.ConnectionViewModel.Commands.DisconnectCommand.Text") };
        }

        #endregion


        #region methods

        private void CommunicationService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // run the event handling in the UI thread in a async way
            // by default, the events are called in a synchronous fashion
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                // Service property names are mapped to this class's names, for example
                // AvailablePorts to Ports and Port to SelectedPort.
                if (e.PropertyName == nameof(ICommunicationService.AvailablePorts))
                    OnPropertyChanged(nameof(Ports));

                if (e.PropertyName == nameof(ICommunicationService.Port))
                    OnPropertyChanged(nameof(SelectedPort));

                // The requery makes WPF re-check Connect, Disconnect and RefreshPorts, which all
                // depend on IsConnected; the toggle button follows the state, also when the service
                // drops the connection by itself.
                if (e.PropertyName == nameof(ICommunicationService.IsConnected)) {
                    this.Log(LogLevel.Info, $"Der Verbindungszustand hat sich geändert: {(IsConnected ? string.Empty : "nicht ")}verbunden");
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(ConnectDisconnectButtonCommand));
                    CommandManager.InvalidateRequerySuggested();
                }

                // CanConnect is not exposed as a property here but feeds ConnectCommand's
                // predicate, so only a requery is needed.
                if (e.PropertyName == nameof(ICommunicationService.CanConnect))
                    CommandManager.InvalidateRequerySuggested();
            });
        }


        public async void Connect()
        {
            // The guard keeps a second click from starting another connection attempt while
            // already connected.
            if (IsConnected)
                return;

            try
            {
                await CommunicationService.ConnectAsync();
            }
            catch (Exception ex)
            {
                this.Log(ex);

                // Requerying after a failure lets the Connect button re-evaluate against the
                // current state.
                CommandManager.InvalidateRequerySuggested();

                await DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConnectionViewModel.Error Messages.Connecting error.Text"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.ConnectionViewModel.Error Messages.Connecting error.Title"),
                    null);
            }


            // A null property name signals that all properties changed, refreshing IsConnected,
            // SelectedPort and the toggle command after success or failure.
            OnPropertyChanged(null as string);
        }


        public void Disconnect()
        {
            if (!IsConnected)
                return;

            CommunicationService.Disconnect();

            // The toggle is refreshed at once here; when the service then raises IsConnected, the
            // handler refreshes it again.
            OnPropertyChanged(nameof(ConnectDisconnectButtonCommand));
        }


        private void RefreshPorts(object parameter) => CommunicationService.UpdatePorts();

        /// <summary>
        /// Ports can be refreshed only while disconnected.
        /// </summary>
        private bool CanRefreshPorts(object parameter) => !IsConnected;

        #endregion


        #region properties

        public bool IsConnected => CommunicationService.IsConnected;

        public IEnumerable<string> Ports => CommunicationService.AvailablePorts;

        public string SelectedPort {
            get => CommunicationService.Port;
            set {
                // The comparison ignores case, so choosing "com3" while "COM3" is set writes
                // nothing.
                if (string.Equals(SelectedPort, value, StringComparison.OrdinalIgnoreCase)) return;

                // A null value is ignored, so clearing the selection keeps the service's current
                // port.
                if (value != null) {
                    CommunicationService.Port = value;
                    OnPropertyChanged(nameof(SelectedPort));
                }
            }
        }

        public ICommand RefreshPortsCommand { get; }

        public NotifyingRelayCommand ConnectDisconnectButtonCommand => (IsConnected ? DisconnectCommand : ConnectCommand);
        public NotifyingRelayCommand ConnectCommand { get; }
        public NotifyingRelayCommand DisconnectCommand { get; }


        private IDialogService DialogService { get; }
        private ICommunicationService CommunicationService { get; }

        #endregion
    }
}
