/*
 * Backs a live monitoring tab for the safety controller's service data. DataRefreshService pushes
 * service data and counters through events. Each data packet is time-stamped, wrapped in a
 * ScrServiceDataViewModel and added to a 30-entry collection. Its voltage and temperature go into
 * two 30-point chart series, and ScrServiceData always exposes the newest entry. The reset command
 * asks the user to confirm, resets the external feedback counter on the device, then reads data
 * back once. Dispose must be called to detach the service and Tx handlers this view model
 * attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.ISD.Diagnostic.WPF.Helpers;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;

using LiveCharts.Defaults;

using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// <para>Provides a view model for <see cref="Views.ScrServiceDataWindowW25"/>
    /// or <see cref="Views.ScrServiceDataWindowWS"/>.</para>
    /// </summary>
    class ScrServiceDataWindowViewModel : BaseViewModel, ICanBeDisplayedAsTab, IDisposable
    {
        // ----- Fields -----

        readonly LimitedObservableCollection<KeyValuePair<DateTime, ScrServiceDataViewModel>> _data
            = new LimitedObservableCollection<KeyValuePair<DateTime, ScrServiceDataViewModel>>(30);

        /// <summary>
        /// Backing fields for the two counters, written only through the private setters below.
        /// </summary>
        uint _safetyRelaySwitchCycleCount;
        uint _externalFeedbackCircuitSwitchCycleCount;
        /// <summary>
        /// The handler is kept so Dispose can remove the very same delegate; a fresh lambda would
        /// not match and would stay attached.
        /// </summary>
        readonly EventHandler _dictionaryChangedHandler;

        /// <summary>
        /// Gets the value to be set in the charts' <c>XAxisStep</c> property,
        /// which prevent very close vertical grid lines with a wrong label.
        /// </summary>
        public long XAxisSteps { get; } = TimeSpan.FromSeconds(10).Ticks;

        /// <summary>
        /// Gets a collection of chart data of the supply voltage.
        /// </summary>
        public LimitedChartValues<DateTimePoint> SupplyVoltageChartValues { get; }
            = new LimitedChartValues<DateTimePoint>(30);

        /// <summary>
        /// Gets a collection of chart data of the temperature.
        /// </summary>
        public LimitedChartValues<DateTimePoint> TemperatureChartValues { get; }
            = new LimitedChartValues<DateTimePoint>(30);

        // ----- Constructors -----

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrServiceDataWindowViewModel"/> class.
        /// </summary>
        /// <param name="dialogService">An abstraction layer for an <see cref="IDialogCoordinator"/>
        /// and OpenFileDialogs.</param>
        /// <param name="scrServiceDataService">A service to get data of the SafetyController.</param>
        /// <exception cref="ArgumentNullException">Gets thrown if one of the arguments is <c>null</c>.</exception>
        public ScrServiceDataWindowViewModel(IDialogService dialogService,
            ScrServiceDataService scrServiceDataService, DataRefreshService dataRefreshService)
        {
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            ScrServiceDataService = scrServiceDataService ?? throw new ArgumentNullException(nameof(scrServiceDataService));
            DataRefreshService = dataRefreshService ?? throw new ArgumentNullException(nameof(dataRefreshService));

            // Updates start arriving as soon as the object is built; Dispose is what stops them.
            DataRefreshService.ScrServiceDataReceived += DataRefreshService_ScrServiceDataReceived;
            DataRefreshService.ScrCountsReceived += DataRefreshService_ScrCountsReceived;

            // Attached before DataPoints wraps the collection, so every change to _data
            // re-announces ScrServiceData, the newest entry.
            _data.CollectionChanged += Data_CollectionChanged;
            // DataPoints is a read-only view over the same _data, so bindings see each entry but
            // cannot change the collection.
            DataPoints = new ReadOnlyLimitedObservableCollection<KeyValuePair<DateTime, ScrServiceDataViewModel>>(_data);

            // The command is enabled only while not busy and while the counter is non-zero.
            ResetExternalFeedbackCicuitSwitchCycleCountCommand = new RelayCommand(ResetExternalFeedbackCicuitSwitchCycleCount, CanResetExternalFeedbackCicuitSwitchCycleCount);

            Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Title");
            // The assignment and the subscription happen in one expression, so the stored handler
            // is exactly the one subscribed.
            Tx.DictionaryChanged += _dictionaryChangedHandler = (sender, e) => Title = Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Title");
        }

        // ----- Methods -----

        async Task LoadScrServiceDataAsync()
        {
            // A call made while a load or reset is running returns at once without loading
            // anything.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Service data is added before counts are requested. If GetCountsAsync fails, the
                // new data point stays and the counters keep their old values.
                var serviceData = await ScrServiceDataService.GetServiceDataAsync();
                // This path only appends to _data, not to the two chart series, so a manual reload
                // adds no chart points.
                _data.Add(new KeyValuePair<DateTime, ScrServiceDataViewModel>(DateTime.Now, new ScrServiceDataViewModel(serviceData)));
                var counts = await ScrServiceDataService.GetCountsAsync();
                SafetyRelaySwitchCycleCount = counts.SafetyRelaySwitchCycleCount;
                ExternalFeedbackCircuitSwitchCycleCount = counts.ExternalFeedbackCircuitSwitchCycleCount;
            }
            catch (Exception ex)
            {
                this.Log(ex);

                await DialogService.ShowErrorAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Error Messages.Loading data failed.Text"));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This is an async void command handler, so all failures are caught and shown here.
        /// </summary>
        async void ResetExternalFeedbackCicuitSwitchCycleCount(object parameter)
        {
            IsBusy = true;
            try
            {
                var option = await DialogService.AskUserAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Text"), new System.Collections.Generic.Dictionary<string, string>
                {
                    [Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Answers.Reset.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Answers.Reset.Text"),
                    [Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Answers.Cancel.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Answers.Cancel.Text")
                }, Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Title"), Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Dialogs.Reset counter.Headline"));

                // Only a result of 0 performs the reset; any other answer leaves the device
                // counter as it is.
                if (option == 0)
                {
                    await ScrServiceDataService.ResetExternalFeedbackCicuitSwitchCycleCountAsync();
                    // The counter is zeroed locally at once; its setter re-queries commands, so
                    // the reset button disables before the read-back finishes.
                    ExternalFeedbackCircuitSwitchCycleCount = 0;
                    // The read-back returns at once while busy, so it takes the busy state over.
                    IsBusy = false;
                    await LoadScrServiceDataAsync();
                }
            }
            catch (Exception ex)
            {
                this.Log(ex);

                await DialogService.ShowErrorAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.ScrServiceDataWindowViewModel.Error Messages.Counter reset error.Text"));
            }
            finally
            {
                // This runs on every path, including a declined dialog and after the read-back, so
                // the busy state never stays set.
                IsBusy = false;
            }
        }

        /// <summary>
        /// With the counter already at 0 there is nothing to reset.
        /// </summary>
        bool CanResetExternalFeedbackCicuitSwitchCycleCount(object parameter) =>
            !IsBusy && ExternalFeedbackCircuitSwitchCycleCount != 0;

        void DataRefreshService_ScrServiceDataReceived(object sender, ScrServiceData serviceData)
        {
            // A single timestamp is shared by the entry and both chart points so they line up on
            // the time axis.
            var now = DateTime.Now;
            _data.Add(new KeyValuePair<DateTime, ScrServiceDataViewModel>(now, new ScrServiceDataViewModel(serviceData)));
            SupplyVoltageChartValues.Add(new DateTimePoint(now, serviceData.Voltage));
            TemperatureChartValues.Add(new DateTimePoint(now, serviceData.Temperature));
        }

        /// <summary>
        /// The values are copied as they are; the setters skip the notification when a counter has
        /// not changed.
        /// </summary>
        void DataRefreshService_ScrCountsReceived(object sender, Results.ScrCountsResult e)
        {
            SafetyRelaySwitchCycleCount = e.SafetyRelaySwitchCycleCount;
            ExternalFeedbackCircuitSwitchCycleCount = e.ExternalFeedbackCircuitSwitchCycleCount;
        }

        void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Always get last -- when the observable collection is clearing,
            // then the _data.Last is null
            OnPropertyChanged(nameof(ScrServiceData));
        }

        /// <summary>
        /// Detaches the three handlers. Without this, DataRefreshService and the static Tx event
        /// keep this view model reachable and keep updating it.
        /// </summary>
        public void Dispose()
        {
            DataRefreshService.ScrServiceDataReceived -= DataRefreshService_ScrServiceDataReceived;
            DataRefreshService.ScrCountsReceived -= DataRefreshService_ScrCountsReceived;
            Tx.DictionaryChanged -= _dictionaryChangedHandler;
        }

        // ----- Properties -----

        public string Name => Title;

        /// <summary>
        /// Gets the last entered service data.
        /// </summary>
        public ScrServiceDataViewModel ScrServiceData => _data?.LastOrDefault().Value;

        /// <summary>
        /// Gets a collection of all service data recorded so far.
        /// </summary>
        public ReadOnlyLimitedObservableCollection<KeyValuePair<DateTime, ScrServiceDataViewModel>> DataPoints { get; }

        /// <summary>
        /// Axis values are DateTime ticks, matching XAxisSteps (10 s = 100,000,000 ticks). The
        /// negated test also catches NaN, so NaN or -1 gives an empty label instead of reaching the
        /// DateTime constructor, which throws on negative ticks.
        /// </summary>
        public Func<double, string> XAxisLabelFormatter => value =>
        {
            if (!(value >= 0))
                return "";
            var time = new DateTime((long)value);
            return time.ToLongTimeString();
        };

        /// <summary>
        /// N1 rounds to one decimal in the current culture, for example 24.06 becomes "24.1 V".
        /// </summary>
        public Func<double, string> SupplyVoltageYAxisLabelFormatter => value => $"{value:N1} V";

        public Func<double, string> TemperatureYAxisLabelFormatter => value => $"{value:N1}°C";

        public uint SafetyRelaySwitchCycleCount
        {
            get => _safetyRelaySwitchCycleCount;
            private set
            {
                if (_safetyRelaySwitchCycleCount == value)
                    return;
                _safetyRelaySwitchCycleCount = value;
                OnPropertyChanged(nameof(SafetyRelaySwitchCycleCount));
            }
        }

        public uint ExternalFeedbackCircuitSwitchCycleCount
        {
            get => _externalFeedbackCircuitSwitchCycleCount;
            private set
            {
                // When SetProperty reports a change, WPF re-queries command states, so the reset
                // button follows the counter between zero and non-zero.
                if (SetProperty(ref _externalFeedbackCircuitSwitchCycleCount, value))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        // ----- Commands -----

        public RelayCommand ResetExternalFeedbackCicuitSwitchCycleCountCommand { get; }

        // ----- Services -----

        protected IDialogService DialogService { get; }

        protected ScrServiceDataService ScrServiceDataService { get; }

        protected DataRefreshService DataRefreshService { get; }
    }
}
