/*
 * Keeps the machine view's list of circuit view models, the selected circuit and a clock display
 * that compares device time with local time. RefreshCircuitsAsync reads circuits from the device
 * and rebuilds the list on the dispatcher. It also replaces the data refresh service and the SCR
 * service data window model that go with those circuits. Two Rx intervals run from construction
 * until Dispose: one advances both clocks every second, and the other fetches the device timestamp
 * every minute. The IsBusy flag is shared by the refresh path, the collection handler and the
 * refresh service's pause callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Unclassified.TxLib;
using System.Windows.Input;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using Unity;
using Unity.Resolution;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels {
    /// <summary>
    /// Represents the machine information view.
    /// </summary>
    internal class MachineInfoViewModel : BaseViewModel, IDisposable {
        /// <summary>
        /// Tells the view whether a circuit refresh has finished. It is reset at the start of each
        /// RefreshCircuitsAsync call and set again once the list is rebuilt.
        /// </summary>
        private bool _didRequestCircuits;
        private ScrServiceDataWindowViewModel _scrServiceDataWindowViewModel;
        private readonly IDisposable _timestampTickIntervalTimerSubscription;
        private readonly IDisposable _timestampRefreshIntervalSubscription;
        /// <summary>
        /// Starts at construction time, so the display has a local time before the first tick.
        /// </summary>
        private DateTime _localTimestamp = DateTime.Now;
        /// <summary>
        /// Null means no device time is known, either before the first fetch or after a failed
        /// fetch.
        /// </summary>
        private DateTime? _timestamp;
        private bool _isTimeDisplayFlipped;
        private DataRefreshService _dataRefreshService;
        /// <summary>
        /// Kept in a field so that Dispose can unsubscribe the same delegate from
        /// Tx.DictionaryChanged.
        /// </summary>
        private readonly EventHandler _dictionaryChangedHandler;

        public ObservableCollection<CircuitViewModel> Circuits { get; } = new ObservableCollection<CircuitViewModel>();

        private CircuitViewModel _selectedCircuit;

        private bool _isDisposed;

        /// <summary>
        /// Occurs if the user wants to show up the configuration window.
        /// </summary>
        public event EventHandler WantsToShowConfigurationWindow;

        /// <summary>
        /// Raises the <see cref="WantsToShowConfigurationWindow"/> event.
        /// </summary>
        protected void OnWantsToShowConfigurationWindow() =>
            WantsToShowConfigurationWindow?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Occurs if the user wants to show up the sensor count difference notice.
        /// </summary>
        public event EventHandler WantsToShowSensorCountDifferenceNotice;

        /// <summary>
        /// Raises the <see cref="WantsToShowSensorCountDifferenceNotice"/> event.
        /// </summary>
        protected void OnWantsToShowSensorCountDifferenceNotice() =>
            WantsToShowSensorCountDifferenceNotice?.Invoke(this, EventArgs.Empty);

        public MachineInfoViewModel(
            ICommunicationService communicationService,
            IDialogService dialogService,
            IUnityContainer container) {
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
            DIContainer = container ?? throw new ArgumentNullException(nameof(container));

            // When the language changes, the display string is rebuilt, because its text comes
            // from Tx.
            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) => {
                OnPropertyChanged(nameof(TimestampDisplayString));
            };

            Circuits.CollectionChanged += Circuits_CollectionChanged;
            FlipTimeDisplayCommand = new RelayCommand(FlipTimeDisplay, CanFlipTimeDisplay);
            SetTimestampCommand = new RelayCommand(SetTimestamp, CanSetTimestamp);

            // Between the minute-long fetches, the device time is moved forward locally one second
            // per tick. For example, a fetched 10:00:00 shows as 10:00:30 after 30 ticks.
            var tickWorker = Observable.Interval(TimeSpan.FromSeconds(1));
            _timestampTickIntervalTimerSubscription = tickWorker.Subscribe(ticks => {
                if (Timestamp.HasValue)
                    Timestamp = Timestamp.Value.AddSeconds(1);
                LocalTimestamp = DateTime.Now;
            });

            var refreshWorker = Observable.Interval(TimeSpan.FromMinutes(1));
            // The async lambda runs as a fire-and-forget handler, so any failure must be handled
            // inside it. On an exception it sets Timestamp to null (the default for DateTime?),
            // which hides the set-time button until a fetch succeeds.
            _timestampRefreshIntervalSubscription = refreshWorker.Subscribe(async ticks => {
                try {
                    var timestamp = await CommunicationService.GetTimestampAsync();
                    Timestamp = timestamp;
                } catch (Exception) {
                    Timestamp = default;
                }
            });
        }

        /// <summary>
        /// Swaps in a new refresh pipeline for the given circuits. A null argument throws before
        /// anything is stopped. When the device is not connected, the old service is still stopped
        /// and the properties are left null.
        /// </summary>
        private async Task SetupDataRefreshServiceAsync(
            IEnumerable<Circuit> circuits) {
            if (circuits == null)
                throw new ArgumentNullException(nameof(circuits));

            // Runs first so that only one DataRefreshService exists at a time. Any service left
            // from an earlier call is stopped and disposed before its replacement is resolved.
            StopDataRefreshService();
            if (CommunicationService.IsConnected) {
                var overrides = new ResolverOverride[] {
                    new ParameterOverride("circuits", circuits),
                    new ParameterOverride("shouldPauseFunction", (Func<bool>)(() => IsBusy))
                };
                DataRefreshService = DIContainer.Resolve<DataRefreshService>(overrides);

                var scrServiceDataService = DIContainer.Resolve<ScrServiceDataService>();
                var counts = await scrServiceDataService.GetCountsAsync();
                // The window model is only created when counts are returned. With null counts,
                // ScrServiceDataWindowViewModel stays null, as StopDataRefreshService left it.
                if (counts != null) {
                    overrides = new ResolverOverride[] {
                        new ParameterOverride("dataRefreshService", DataRefreshService),
                    };
                    ScrServiceDataWindowViewModel = 
                        DIContainer.Resolve<ScrServiceDataWindowViewModel>(overrides);
                }

                // Started last, after the optional window model has been resolved against it.
                DataRefreshService.Start();
            }
        }

        /// <summary>
        /// Every step is null-conditional, so this can be called when nothing is running. Setting
        /// the properties to null raises change notifications for the view.
        /// </summary>
        private void StopDataRefreshService() {
            DataRefreshService?.Stop();
            DataRefreshService?.Dispose();
            DataRefreshService = null;
            ScrServiceDataWindowViewModel?.Dispose();
            ScrServiceDataWindowViewModel = null;
        }

        /// <summary>
        /// Exceptions thrown by GetCircuitsAsync are not caught here: they leave the method after
        /// the finally block has cleared IsBusy. Errors reported through result.Exception are shown
        /// in dialogs instead.
        /// </summary>
        public async Task RefreshCircuitsAsync(IProgress<double> progress) {
            IsBusy = true;
            // Cleared before the fetch and set true again only after the list has been rebuilt.
            DidRequestCircuits = false;

            progress?.Report(0);
            StopDataRefreshService();
            var service = new CircuitService(CommunicationService);

            // Starts as an empty sequence and is replaced by the service result.
            var circuits = Array.Empty<Circuit>() as IEnumerable<Circuit>;
            try {
                var result = await service.GetCircuitsAsync(progress);
                circuits = result.Circuits;

                // The setup and the list rebuild run through the dispatcher because they change
                // bound collections and properties. IsBusy is still true here. Because of that,
                // Circuits_CollectionChanged does not set DidRequestCircuits while items are
                // added.
                await DispatcherHelper.RunAsync(async () => {
                    await SetupDataRefreshServiceAsync(circuits);
                    // Clearing drops the selected circuit from the list, so the collection handler
                    // resets SelectedCircuit. The first Add then selects the first circuit again.
                    Circuits.Clear();
                    foreach (var circuit in circuits) {
                        var overrides = new ResolverOverride[] {
                            new ParameterOverride("circuit", circuit)
                        };
                        var circuitViewModel = DIContainer.Resolve<CircuitViewModel>(overrides);
                        Circuits.Add(circuitViewModel);
                    }
                    OnPropertyChanged(nameof(IsBusy));
                });

                progress?.Report(1);
                DidRequestCircuits = true;

                // A mismatch between expected and actual sensor counts arrives as an
                // AggregateException whose InnerException is a SensorCountMismatchException. Any
                // other exception falls through to the generic error dialog below.
                if (result.Exception != null) {
                    var aggregateException = result.Exception as AggregateException;
                    if (aggregateException != null) {
                        var sensorCountException = aggregateException.InnerException as SensorCountMismatchException;
                        if (sensorCountException != null) {
                            var e = sensorCountException;
                            var result2 = await DialogService.AskUserAsync(
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Text", new Dictionary<string, string> {
                                    ["circuitID"] = $"{e.CircuitID + 1}",
                                    ["actualSensorCount"] = $"{e.ActualSensorCount}",
                                    ["expectedSensorCount"] = $"{e.ExpectedSensorCount}",
                                }),
                                new Dictionary<string, string> {
                                    [Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.Yes.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.Yes.Text"),
                                    [Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.No.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.No.Text"),
                                    [Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.Edit.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Answers.Edit.Text"),
                                },
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Title"),
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Dialogs.Different Number of Devices.Headline"));

                            // The switch treats 0, 1 and 2 as the Yes, No and Edit entries, in the
                            // order they were added to the answers dictionary. Any other value
                            // does nothing.
                            switch (result2) {
                                case 0: {
                                        try {
                                            var configurationService = new ConfigurationService(CommunicationService);
                                            var configuration = await configurationService.GetConfigurationAsync();
                                            // The configured lengths are copied, and only the
                                            // entry for the mismatched circuit is overwritten. For
                                            // example, lengths {10, 12, 8} with CircuitID 1 and
                                            // ActualSensorCount 14 become {10, 14, 8} and are
                                            // written back.
                                            var lengths = configuration.CircuitLengths.ToArray();
                                            lengths[e.CircuitID] = (byte)e.ActualSensorCount;
                                            await configurationService.WriteCircuitLengthsAsync(lengths);
                                            await DialogService.ShowInfoAsync(
                                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Success Message.Text"),
                                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Success Message.Title"));

                                            // Reloads the circuits with the corrected lengths.
                                            // This nested call sets and clears IsBusy itself
                                            // before the outer finally clears it again.
                                            await RefreshCircuitsAsync(progress);

                                            break;
                                        } catch (Exception) {
                                            await DialogService.ShowErrorAsync(
                                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Circuit length transfer error.Text"),
                                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Circuit length transfer error.Title"));
                                        }
                                        break;
                                    }
                                case 1:
                                    OnWantsToShowSensorCountDifferenceNotice();
                                    break;
                                case 2:
                                    OnWantsToShowSensorCountDifferenceNotice();
                                    OnWantsToShowConfigurationWindow();
                                    break;
                            }
                            // Returns after any mismatch dialog so the generic error dialog is not
                            // shown too. The finally block still runs.
                            return;
                        }
                    }
                    await DialogService.ShowErrorAsync(
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Refresh circuits error.Detailled Text", "exceptionMessage", result.Exception.ToDetailledString()),
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Refresh circuits error.Title"));
                }
            } finally {
                IsBusy = false;
                // If the connection was lost during the refresh, the refresh service created for
                // it is torn down again.
                if (!CommunicationService.IsConnected) {
                    StopDataRefreshService();
                }
            }
        }

        /// <summary>
        /// Refreshes the timestamp.
        /// </summary>
        public async Task RefreshTimestampAsync() {
            // IsBusy is raised around the fetch, and the refresh service's pause callback reads
            // this same flag. On failure the error is logged and the device time becomes unknown.
            IsBusy = true;
            try {
                var timestamp = await CommunicationService.GetTimestampAsync();
                Timestamp = timestamp;
            } catch (Exception ex) {
                this.Log(ex);
                Timestamp = null;
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The interval subscriptions are disposed only when disposing is true. StopDataRefreshService
        /// stops the refresh service and disposes it with the window model.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // A second call does nothing because _isDisposed is already set.
            if (!_isDisposed) {
                if (disposing) {
                    // Unsubscribed first so that a language change after disposal no longer raises
                    // property changes on this object.
                    Tx.DictionaryChanged -= _dictionaryChangedHandler;
                    StopDataRefreshService();
                    _timestampRefreshIntervalSubscription.Dispose();
                    _timestampTickIntervalTimerSubscription.Dispose();
                }
                _isDisposed = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Keeps SelectedCircuit pointing at an item in the list. If nothing is selected and items
        /// exist, the first is chosen. If the selected item has been removed, the first remaining
        /// item or null is chosen.
        /// </summary>
        private void Circuits_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (SelectedCircuit == null &&
                Circuits.Any()) {
                SelectedCircuit = Circuits.FirstOrDefault();
                // Only when the list fills outside RefreshCircuitsAsync is the refresh flag set
                // here. During a refresh, IsBusy is true and the method sets the flag itself
                // afterwards.
                if (!IsBusy)
                    DidRequestCircuits = true;
                return;
            }

            if (SelectedCircuit != null &&
                !Circuits.Contains(SelectedCircuit)) {
                SelectedCircuit = Circuits.FirstOrDefault();
            }
        }

        private void FlipTimeDisplay(object parameter) {
            IsTimeDisplayFlipped = !IsTimeDisplayFlipped;
        }

        private bool CanFlipTimeDisplay(object parameter) => true;

        /// <summary>
        /// The command handler is async void, so every exception is caught here and shown instead
        /// of escaping. It writes the current local time to the device, returns the display to its
        /// unflipped state, and then reads the time back.
        /// </summary>
        private async void SetTimestamp(object parameter) {
            try {
                var setTimestampRequest = new TimestampWriteRequest {
                    Timestamp = DateTime.Now,
                };
                await CommunicationService.SendRequestAsync(setTimestampRequest);
                IsTimeDisplayFlipped = false;
                // RefreshTimestampAsync handles its own errors, so a failed read-back leaves
                // Timestamp null without showing the error dialog.
                await RefreshTimestampAsync();
            } catch (Exception ex) {
                this.Log(ex);
                await DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set timestamp error.Detailled text", "exceptionMessage", ex.Message),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set timestamp error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set timestamp error.Text"));
            }
        }

        /// <summary>
        /// Allowed only while a connection exists. The command re-checks this through RelayCommand.
        /// </summary>
        private bool CanSetTimestamp(object parameter) => CommunicationService.IsConnected;

        public bool DidRequestCircuits {
            get => _didRequestCircuits;
            private set {
                // Raises a change notification only on a real change, so setting the same value
                // twice notifies once.
                if (_didRequestCircuits == value)
                    return;
                _didRequestCircuits = value;
                OnPropertyChanged(nameof(DidRequestCircuits));
            }
        }

        public ScrServiceDataWindowViewModel ScrServiceDataWindowViewModel {
            get => _scrServiceDataWindowViewModel;
            private set {
                if (Equals(_scrServiceDataWindowViewModel, value))
                    return;
                _scrServiceDataWindowViewModel = value;
                OnPropertyChanged(nameof(ScrServiceDataWindowViewModel));
            }
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        public DateTime? Timestamp {
            get => _timestamp;
            private set {
                // Both derived properties are notified along with Timestamp, because the display
                // string and the button visibility are computed from it.
                if (_timestamp == value)
                    return;

                _timestamp = value;
                OnPropertyChanged(nameof(TimestampDisplayString));
                OnPropertyChanged(nameof(ShowTimeSetButton));
                OnPropertyChanged(nameof(Timestamp));
            }
        }

        public DateTime LocalTimestamp {
            get => _localTimestamp;
            private set {
                // This setter also notifies the derived properties, because each tick changes the
                // local time even when the device time is unknown.
                if (_localTimestamp == value)
                    return;
                _localTimestamp = value;
                OnPropertyChanged(nameof(TimestampDisplayString));
                OnPropertyChanged(nameof(ShowTimeSetButton));
                OnPropertyChanged(nameof(LocalTimestamp));
            }
        }

        /// <summary>
        /// An unknown device time is shown as "---". Both times use the default DateTime
        /// formatting, inserted into the localized template.
        /// </summary>
        public string TimestampDisplayString =>
            Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.TimestampDisplayString", "deviceTime", $"{(Timestamp == null ? "---" : $"{Timestamp}")}", "localTime", $"{LocalTimestamp}");

        public bool ShowTimeSetButton {
            get {
                // With no device time there is nothing to compare, so the button stays hidden.
                if (Timestamp == null)
                    return false;
                // The device clock has whole seconds, so the button is shown only when the clocks
                // are a second or more apart.
                return Math.Abs((Timestamp.Value - LocalTimestamp).TotalSeconds) >= 1;
            }
        }

        public bool IsTimeDisplayFlipped {
            get => _isTimeDisplayFlipped;
            set {
                // Toggled by FlipTimeDisplayCommand and reset to false after a successful set-time
                // request.
                if (_isTimeDisplayFlipped == value)
                    return;

                _isTimeDisplayFlipped = value;
                OnPropertyChanged(nameof(IsTimeDisplayFlipped));
            }
        }

        /// <summary>
        /// Gets or sets the selected circuit.
        /// </summary>
        public CircuitViewModel SelectedCircuit {
            get => _selectedCircuit;
            set {
                // Keeps the IsSelected flags in step: the old circuit is cleared before the new
                // one is marked.
                if (Equals(_selectedCircuit, value))
                    return;

                if (value != SelectedCircuit) {
                    if (SelectedCircuit != null)
                        SelectedCircuit.IsSelected = false;
                    _selectedCircuit = value;
                    if (value != null) {
                        // If marking the new circuit fails, the field still holds the new value.
                        // An error dialog is shown synchronously and the change notification is
                        // still raised.
                        try {
                            value.IsSelected = true;
                        } catch (Exception ex) {
                            DialogService.ShowError(
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set selected circuit error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set selected circuit error.Title"),
                                Tx.T("SDI.Diagnostic.WPF:ViewModels.MachineInfoViewModel.Error Messages.Set selected circuit error.Text"));
                        }
                    }
                    OnPropertyChanged(nameof(SelectedCircuit));
                }
            }
        }

        public ICommand FlipTimeDisplayCommand { get; }

        public ICommand SetTimestampCommand { get; }

        private IDialogService DialogService { get; }

        private ICommunicationService CommunicationService { get; }

        /// <summary>
        /// Internal so that other code in the assembly can read the current service. It is replaced
        /// only through SetupDataRefreshServiceAsync and StopDataRefreshService.
        /// </summary>
        internal DataRefreshService DataRefreshService {
            get => _dataRefreshService;
            private set {
                if (Equals(_dataRefreshService, value))
                    return;

                _dataRefreshService = value;
                OnPropertyChanged(nameof(DataRefreshService));
            }
        }

        private IUnityContainer DIContainer { get; }
    }
}
