/*
 * Wraps a diagnostic circuit model for the WPF UI. It mirrors the circuit's text properties,
 * falling back to numbered defaults, keeps one SensorViewModel per model sensor, and feeds two
 * chart series that plot supply voltage and temperature against sensor ID. Property and collection
 * changes from the model, and property changes from the sensor view models, are relayed as change
 * notifications, and chart points are updated when a sensor's Data changes. Commands refresh the
 * circuit or its sensors, open an edit dialog, clear the sensor selection and reset a sensor's
 * opening counter. Most of them are allowed only while connected and while neither the circuit nor
 * any sensor is busy.
 */
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.ViewModels.Interfaces;
using Selvinix.Utilities;
using Selvinix.Utilities.Services;
using LiveCharts;
using LiveCharts.Defaults;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    internal class CircuitViewModel : BaseViewModel<Circuit, Circuit>, ISelectable, ICanBeDisplayedAsTab
    {
        /// <summary>
        /// Builds the sensor view models and chart points from the sensors already in the model,
        /// then subscribes to later collection changes. Chart point i and _sensors[i] describe the
        /// same sensor. Both are added in the same loop iteration, which the index lookup in
        /// SensorViewModel_PropertyChanged depends on.
        /// </summary>
        public CircuitViewModel(Circuit circuit, ICommunicationService communicationService, IDialogService dialogService) : base(circuit)
        {
            if (circuit == null) throw new ArgumentNullException(nameof(circuit));
            this.DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));

            // Lets model edits made elsewhere, such as through the edit dialog, reach bindings on
            // this view model's wrapper properties.
            this.ModelObject.PropertyChanged += this.ModelObject_PropertyChanged;

            // X of each chart point is the raw zero-based sensor ID. XAxisLabelFormatter later
            // shows it one-based.
            foreach (Sensor sensor in this.ModelObject.Sensors)
            {
                SensorViewModel sensorViewModel = new SensorViewModel(sensor, communicationService);
                sensorViewModel.PropertyChanged += this.SensorViewModel_PropertyChanged;
                this._sensors.Add(sensorViewModel);

                this.SupplyVoltageChartValues.Add(new ObservablePoint(sensor.ID, sensorViewModel.Data.SupplyVoltage));
                this.TemperatureChartValues.Add(new ObservablePoint(sensor.ID, sensorViewModel.Data.Temperature));
            }
            // Subscribed only after the initial sensors are wrapped, so those sensors are not
            // added a second time by the handler.
            this.ModelObject.Sensors.CollectionChanged += this.ModelObject_Sensors_CollectionChanged;

            // Exposes the private list read-only. Only the collection-changed handler and the
            // constructor modify _sensors.
            this.Sensors = new ReadOnlyObservableCollection<SensorViewModel>(this._sensors);

            // CanExecute delegates are only re-evaluated when WPF requeries. That is why the
            // refresh paths call CommandManager.InvalidateRequerySuggested after awaiting.
            this.RefreshCommand = new RelayCommand(this.Refresh, this.CanRefresh);
            this.RefreshSensorsCommand = new RelayCommand(this.RefreshSensors, this.CanRefreshSensors);
            this.EditCommand = new RelayCommand<Wrapper<EditCircuitViewModel>>(this.Edit, this.CanEdit);
            this.ClearSensorSelectionCommand = new RelayCommand(this.ClearSensorSelection, this.CanClearSensorSelection);
            this.ResetOpeningsCommand = new RelayCommand<SensorViewModel>(this.ResetOpenings, this.CanResetOpenings);
        }


        /// <summary>
        /// Forces WPF to re-run every CanExecute once the awaited model refresh completes, since
        /// busy and connection state may have changed meanwhile.
        /// </summary>
        public async Task RefreshCircuitAsync(IProgress<double> progress)
        {
            await this.ModelObject.RefreshAsync(progress);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Same as RefreshCircuitAsync but reloads only the sensor list of the model. Added or
        /// removed sensors arrive through ModelObject_Sensors_CollectionChanged.
        /// </summary>
        public async Task RefreshSensorsAsync(IProgress<double> progress)
        {
            await this.ModelObject.RefreshSensorsAsync(progress);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only these four model property names are relayed. They share names with the wrapper
        /// properties, so the same name is raised and the getters recompute their default-text
        /// fallback.
        /// </summary>
        private void ModelObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.Name):
                    this.OnPropertyChanged(nameof(this.Name));
                    break;

                case nameof(this.Info):
                    this.OnPropertyChanged(nameof(this.Info));
                    break;

                case nameof(this.MachineName):
                    this.OnPropertyChanged(nameof(this.MachineName));
                    break;

                case nameof(this.MachinePosition):
                    this.OnPropertyChanged(nameof(this.MachinePosition));
                    break;
            }
        }

        /// <summary>
        /// Translates sensor-level changes into circuit-level ones: a busy sensor makes the circuit
        /// report busy, and an opened sensor changes IsAnySensorOpen.
        /// </summary>
        private void SensorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SensorViewModel sensorViewModel = (SensorViewModel)sender;

            switch (e.PropertyName)
            {
                case nameof(SensorViewModel.IsBusy):
                    this.OnPropertyChanged(nameof(this.IsBusy));
                    break;

                case nameof(SensorViewModel.IsOpen):
                    this.OnPropertyChanged(nameof(this.IsAnySensorOpen));
                    break;

                case nameof(SensorViewModel.Data):
                    // Update Charts: the points are kept in the order of the view models, which
                    // after a removal no longer matches the sensor IDs.
                    int index = this._sensors.IndexOf(sensorViewModel);
                    // Data being null sets the point to 0. For example, a sensor at list index 2
                    // losing its data drops both its voltage and temperature bars to zero.
                    this.SupplyVoltageChartValues[index].Y = sensorViewModel.Data?.SupplyVoltage ?? 0;
                    this.TemperatureChartValues[index].Y = sensorViewModel.Data?.Temperature ?? 0;

                    break;
            }
        }

        /// <summary>
        /// Keeps _sensors and the chart series, which are bound to the UI, in step with the model's
        /// sensor collection.
        /// </summary>
        private void ModelObject_Sensors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Invoke runs the handler again synchronously on the UI thread, so the background
            // caller waits until the lists are updated.
            if (!DispatcherHelper.UIDispatcher.CheckAccess())
            {
                DispatcherHelper.UIDispatcher.Invoke(() => this.ModelObject_Sensors_CollectionChanged(sender, e));
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Sensor sensor in e.NewItems)
                    {
                        SensorViewModel sensorViewModel = new SensorViewModel(sensor, this.CommunicationService);
                        sensorViewModel.PropertyChanged += this.SensorViewModel_PropertyChanged;
                        this._sensors.Add(sensorViewModel);

                        this.SupplyVoltageChartValues.Add(new ObservablePoint(sensor.ID, sensorViewModel.Data.SupplyVoltage));
                        this.TemperatureChartValues.Add(new ObservablePoint(sensor.ID, sensorViewModel.Data.Temperature));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (Sensor sensor in e.OldItems)
                    {
                        // Matches view models and chart points by sensor ID rather than by index.
                        // The handler is unsubscribed so a removed sensor no longer updates this
                        // circuit's charts.
                        SensorViewModel toRemove = this.Sensors.First(s => s.ID == sensor.ID);
                        toRemove.PropertyChanged -= this.SensorViewModel_PropertyChanged;
                        this._sensors.Remove(toRemove);

                        this.SupplyVoltageChartValues.Remove(this.SupplyVoltageChartValues.Single(point => point.X == sensor.ID));
                        this.TemperatureChartValues.Remove(this.TemperatureChartValues.Single(point => point.X == sensor.ID));
                    }
                    break;

                // A reset gives no OldItems, so every existing view model is unsubscribed before
                // the lists are emptied.
                case NotifyCollectionChangedAction.Reset:
                    foreach (SensorViewModel sensorViewModel in this._sensors)
                    {
                        sensorViewModel.PropertyChanged -= this.SensorViewModel_PropertyChanged;
                    }
                    this._sensors.Clear();

                    this.SupplyVoltageChartValues.Clear();
                    this.TemperatureChartValues.Clear();
                    break;

                default:
                    throw new NotImplementedException();
            }

            // SensorCollection is a separate property over the same collection, so bindings to it
            // need their own notification.
            this.OnPropertyChanged(nameof(this.SensorCollection));
            this.OnPropertyChanged(nameof(this.IsAnySensorOpen));
        }

        /// <summary>
        /// On OK the changes are committed first and the dialog closes only if that succeeds. On
        /// failure the error is shown and the dialog stays open. Cancel closes at once without
        /// writing.
        /// </summary>
        private async void EditCircuitViewModel_ButtonClicked(object sender, bool clickedOK)
        {
            EditCircuitViewModel viewModel = (EditCircuitViewModel)sender;

            if (clickedOK)
            {
                this.BeginTask();

                try
                {
                    // Write new data to ISD
                    await viewModel.CommitAsync(null);

                    // Close the dialog
                    viewModel.Close();
                }
                catch (AggregateException ex)
                {
                    // An AggregateException and any other exception are reported with different
                    // message texts: data write error versus value write error.
                    await this.DialogService.ShowErrorAsync(
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Data write error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Data write error.Title"),
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Data write error.Text"));
                }
                catch (Exception ex)
                {
                    await this.DialogService.ShowErrorAsync(
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value write error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value write error.Title"),
                        Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value write error.Text"));
                }
                finally
                {
                    this.EndTask();
                }
            }
            else
            {
                // Close the dialog
                viewModel.Close();
            }
        }

        /// <summary>
        /// After the dialog commits, the circuit and then each sensor are reloaded one after
        /// another, so the view shows what was actually written.
        /// </summary>
        private async void EditCircuitViewModel_CommittedChanges(object sender, EventArgs e)
        {
            this.BeginTask();

            try
            {
                try
                {
                    await this.RefreshCircuitAsync(null);

                    // Sensors are awaited one at a time. The first failure stops the loop and
                    // skips the remaining sensors.
                    foreach (SensorViewModel vm in this.Sensors)
                    {
                        await vm.RefreshAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Show message box
                    await DispatcherHelper.RunAsync(async () =>
                    {
                        // Marshalled through DispatcherHelper.RunAsync so the error dialog is
                        // shown on the UI dispatcher.
                        await this.DialogService.ShowErrorAsync(
                            Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value read error.Detailled text", "exceptionMessage", ex.ToDetailledString()),
                            Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value read error.Title"),
                            Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Value read error.Text"));
                    });
                }
            }
            finally
            {
                this.EndTask();
            }
        }

        /// <summary>
        /// Unsubscribes all three handlers that Edit attached, so a closed dialog no longer calls
        /// back into this view model.
        /// </summary>
        private void EditCircuitViewModel_Closed(object sender, EventArgs e)
        {
            EditCircuitViewModel viewModel = (EditCircuitViewModel)sender;
            viewModel.ButtonClicked -= this.EditCircuitViewModel_ButtonClicked;
            viewModel.CommittedChanges -= this.EditCircuitViewModel_CommittedChanges;
            viewModel.Closed -= this.EditCircuitViewModel_Closed;
        }


        /// <summary>
        /// Refreshes the circuit data, then its sensor list. An error in the first step skips the
        /// second. The finally block clears the busy state and requeries commands whatever the
        /// outcome.
        /// </summary>
        private async void Refresh(object parameter)
        {
            this.BeginTask();

            try
            {
                await this.RefreshCircuitAsync(null);
                await this.RefreshSensorsAsync(null);
            }
            catch (Exception ex)
            {
                // User-facing and logged circuit numbers are ID + 1. For example, ID 0 is reported
                // as circuit 1.
                this.Log(LogLevel.Error, $"Beim Aktualisieren von Diagnosekreis {this.ID + 1} ist ein Fehler aufgetreten.");
                this.Log(ex, LogLevel.Error);

                await this.DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh circuit error.Detailled text", "exceptionMessage", ex.Message),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh circuit error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh circuit error.Text", "id", $"{this.ID + 1}"));
            }
            finally
            {
                this.EndTask();
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Needs an open connection and no running task on the circuit or any of its sensors.
        /// </summary>
        private bool CanRefresh(object parameter)
        {
            return !this.IsBusy && this.CommunicationService.IsConnected;
        }

        /// <summary>
        /// Unlike Refresh, this reloads the sensor list and then each sensor's own values, but not
        /// the circuit data.
        /// </summary>
        private async void RefreshSensors(object parameter)
        {
            this.BeginTask();

            try
            {
                // First refresh all sensors
                await this.RefreshSensorsAsync(null);

                // Then refresh the sensor values
                foreach (SensorViewModel vm in this.Sensors)
                {
                    await vm.RefreshAsync();
                }
            }
            catch (Exception ex)
            {
                this.Log(LogLevel.Error, $"Beim Aktualisieren der Sensoren von Diagnosekreis {this.ID + 1} ist ein Fehler aufgetreten.");
                this.Log(ex, LogLevel.Error);

                await this.DialogService.ShowErrorAsync(
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh sensors of circuit error.Detailled text", "exceptionMessage", ex.Message),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh sensors of circuit error.Title"),
                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Refresh sensors of circuit error.Text", "id", $"{this.ID + 1}"));
            }
            finally
            {
                this.EndTask();
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool CanRefreshSensors(object parameter)
        {
            return !this.IsBusy && this.CommunicationService.IsConnected;
        }

        /// <summary>
        /// Creates a new edit dialog each time, passing a delegate so the dialog can check the
        /// connection state live rather than once at creation.
        /// </summary>
        private void Edit(Wrapper<EditCircuitViewModel> parameter)
        {
            EditCircuitViewModel viewModel = new EditCircuitViewModel(this.ModelObject, () => this.CommunicationService.IsConnected, this.DialogService);
            viewModel.ButtonClicked += this.EditCircuitViewModel_ButtonClicked;
            viewModel.CommittedChanges += this.EditCircuitViewModel_CommittedChanges;
            viewModel.Closed += this.EditCircuitViewModel_Closed;
            // The optional Wrapper lets the caller receive the created dialog view model, for
            // example to interact with it after it is shown.
            if (parameter != null)
            {
                parameter.Value = viewModel;
            }
            this.DialogService.ShowWindow(viewModel);
        }

        /// <summary>
        /// Uses the same conditions as CanRefresh.
        /// </summary>
        private bool CanEdit(Wrapper<EditCircuitViewModel> parameter)
        {
            return this.CommunicationService.IsConnected && !this.IsBusy;
        }

        private void ClearSensorSelection(object parameter)
        {
            this.SelectedSensor = null;
        }

        private bool CanClearSensorSelection(object parameter)
        {
            return this.SelectedSensor != null;
        }

        /// <summary>
        /// Asks for confirmation, then resets the chosen sensor's opening counter. Any failure is
        /// logged and reported with a single message.
        /// </summary>
        private async void ResetOpenings(SensorViewModel sensor)
        {
            this.BeginTask();

            try
            {
                int answer = await this.DialogService.AskUserAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Text"),
                                                                    new System.Collections.Generic.Dictionary<string, string>
                                                                    {
                                                                        [Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Answers.Reset.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Answers.Reset.Text"),
                                                                        [Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Answers.Cancel.Title")] = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Answers.Cancel.Text")
                                                                    },
                                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Title"),
                                                                    Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Questions.Reset Counter.Headline"));

                // Only an answer of 0 resets the counter. The Reset entry is listed first in the
                // dictionary, and Cancel is second.
                if (answer == 0)
                {
                    await sensor?.ResetOpeningCountAsync();
                }
            }
            catch (Exception ex)
            {
                this.Log(ex, LogLevel.Error);
                await this.DialogService.ShowErrorAsync(Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Error Messages.Counter reset error.Text"), null, null);
            }
            finally
            {
                this.EndTask();
            }
        }

        /// <summary>
        /// Disabled when no sensor is given, when its counter is already 0, or while anything is
        /// busy.
        /// </summary>
        private bool CanResetOpenings(SensorViewModel sensor)
        {
            return sensor != null && sensor.Openings > 0 && !this.IsBusy;
        }


        /// <summary>
        /// Zero-based circuit ID from the model. Displayed values add 1 to it.
        /// </summary>
        public byte ID => this.ModelObject.ID;

        /// <summary>
        /// Whitespace-only or empty model names show a localized default containing the one-based
        /// circuit number. The setter compares against that displayed value, so assigning the
        /// default text itself when the model name is empty changes nothing.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.ModelObject.Name))
                {
                    return Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Name", "circuitID", $"{this.ID + 1}");
                }
                else
                {
                    return this.ModelObject.Name;
                }
            }
            set
            {
                if (this.Name != value)
                {
                    this.ModelObject.Name = value;
                    this.OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        /// Follows the same default-text pattern as Name, using the Info pattern.
        /// </summary>
        public string Info
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.ModelObject.Info))
                {
                    return Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Info", "circuitID", $"{this.ID + 1}");
                }
                else
                {
                    return this.ModelObject.Info;
                }
            }
            set
            {
                if (this.Info != value)
                {
                    this.ModelObject.Info = value;
                    this.OnPropertyChanged(nameof(this.Info));
                }
            }
        }

        /// <summary>
        /// Follows the same default-text pattern as Name, using the machine name pattern.
        /// </summary>
        public string MachineName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.ModelObject.MachineName))
                {
                    return Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Machine name", "circuitID", $"{this.ID + 1}");
                }
                else
                {
                    return this.ModelObject.MachineName;
                }
            }
            set
            {
                if (this.MachineName != value)
                {
                    this.ModelObject.MachineName = value;
                    this.OnPropertyChanged(nameof(this.MachineName));
                }
            }
        }

        /// <summary>
        /// Follows the same default-text pattern as Name, using the machine position pattern.
        /// </summary>
        public string MachinePosition
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.ModelObject.MachinePosition))
                {
                    return Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Machine position", "circuitID", $"{this.ID + 1}");
                }
                else
                {
                    return this.ModelObject.MachinePosition;
                }
            }
            set
            {
                if (this.MachinePosition != value)
                {
                    this.ModelObject.MachinePosition = value;
                    this.OnPropertyChanged(nameof(this.MachinePosition));
                }
            }
        }

        public ReadOnlyObservableCollection<SensorViewModel> Sensors { get; }

        /// <summary>
        /// Same collection as Sensors, typed as IEnumerable for bindings. It is raised separately
        /// after the sensor list changes.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SensorViewModel> SensorCollection => this.Sensors;

        /// <summary>
        /// Selecting a sensor that failed to load or has not loaded yet clears the selection
        /// instead. The previous sensor is unmarked in either case. IsSelected is kept in sync on
        /// both the old and the new view model.
        /// </summary>
        public SensorViewModel SelectedSensor
        {
            get { return this._selectedSensor; }
            set
            {
                if (Equals(this._selectedSensor, value)) { return; }

                if (value != this.SelectedSensor)
                {
                    if (this.SelectedSensor != null)
                    {
                        this.SelectedSensor.IsSelected = false;
                    }

                    // For example, picking a sensor whose HasLoadingError is true leaves
                    // SelectedSensor null. The notification is still raised so the UI drops its
                    // highlight.
                    if (value != null && (value.HasLoadingError || !value.IsLoaded))
                    {
                        value = null;
                    }

                    this._selectedSensor = value;

                    if (value != null)
                    {
                        value.IsSelected = true;
                    }
                    this.OnPropertyChanged(nameof(this.SelectedSensor));
                }
            }
        }

        /// <summary>
        /// Computed on each read. It is raised from the sensor IsOpen relay and after collection
        /// changes.
        /// </summary>
        public bool IsAnySensorOpen => this.Sensors.Any(sensor => sensor.IsOpen);

        /// <summary>
        /// Hides the base IsBusy so the commands and bindings here see a circuit as busy while any
        /// of its sensors is busy.
        /// </summary>
        public new bool IsBusy => base.IsBusy || this.Sensors.Any(sensor => sensor.IsBusy);

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }
        }
        private bool _isSelected = false;

        /// <summary>
        /// Labels only whole-number axis values that are an existing sensor ID, shown one-based.
        /// For example, 0 becomes "1", while 2.5 or an ID without a sensor becomes empty. A new
        /// delegate is returned on each read.
        /// </summary>
        public Func<double, string> XAxisLabelFormatter => new Func<double, string>((value) =>
        {
            if (value.IsWholeNumber() && this.Sensors.FirstOrDefault(s => s.ID == value) != null)
            {
                return $"{value + 1}";
            }
            else
            {
                return string.Empty;
            }
        });

        /// <summary>
        /// One point per sensor, with X as the sensor ID and Y as the supply voltage. The order
        /// matches _sensors.
        /// </summary>
        public ChartValues<ObservablePoint> SupplyVoltageChartValues
        {
            get { return this._supplyVoltageChartValues; }
            set
            {
                if (Equals(this._supplyVoltageChartValues, value)) { return; }

                this._supplyVoltageChartValues = value;
                this.OnPropertyChanged(nameof(this.SupplyVoltageChartValues));
            }
        }
        private ChartValues<ObservablePoint> _supplyVoltageChartValues = new ChartValues<ObservablePoint>();

        /// <summary>
        /// One decimal with a volt unit. For example, 23.46 becomes "23.5 V", with separators
        /// following the current culture.
        /// </summary>
        public Func<double, string> SupplyVoltageYAxisLabelFormatter => new Func<double, string>((value) => $"{value:N1} V");

        /// <summary>
        /// Parallel to SupplyVoltageChartValues, holding temperature in the same order.
        /// </summary>
        public ChartValues<ObservablePoint> TemperatureChartValues
        {
            get { return this._temperatureChartValues; }
            set
            {
                if (Equals(this._temperatureChartValues, value)) { return; }

                this._temperatureChartValues = value;
                this.OnPropertyChanged(nameof(this.TemperatureChartValues));
            }
        }
        private ChartValues<ObservablePoint> _temperatureChartValues = new ChartValues<ObservablePoint>();

        /// <summary>
        /// One decimal with a Celsius suffix. For example, 21.04 becomes "21.0°C".
        /// </summary>
        public Func<double, string> TemperatureYAxisLabelFormatter => new Func<double, string>((value) => $"{value:N1}°C");

        public ICommand RefreshCommand { get; }

        public ICommand RefreshSensorsCommand { get; }

        public ICommand EditCommand { get; }

        public ICommand ClearSensorSelectionCommand { get; }

        public ICommand ResetOpeningsCommand { get; }


        protected IDialogService DialogService { get; }

        private ICommunicationService CommunicationService { get; }


        /// <summary>
        /// Backing list for Sensors. It is changed only by the constructor and the
        /// collection-changed handler, which keep it index-aligned with both chart series.
        /// </summary>
        private readonly ObservableCollection<SensorViewModel> _sensors = new ObservableCollection<SensorViewModel>();


        /// <summary>
        /// Holds null or a sensor that was loaded without error when it was selected.
        /// </summary>
        private SensorViewModel _selectedSensor;
    }
}
