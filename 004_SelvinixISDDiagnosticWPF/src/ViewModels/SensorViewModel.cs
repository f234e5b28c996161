/*
 * Wraps a Sensor model for the UI and re-raises the model's property changes under its own
 * property names. Each change of the model's Data adds a timestamped SensorDataViewModel to a
 * history limited to 30 entries, and adds supply voltage and temperature points to two chart
 * series limited to 10 points each. Data always exposes the newest history entry, and the
 * history's CollectionChanged event is what announces it. When the model leaves Name or Position
 * empty, localized default texts are built from the circuit and sensor IDs. Selecting the sensor
 * clears the chart series if the newest sample is stale.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.WPF.Models;
using Selvinix.ISD.Diagnostic.WPF.Helpers;
using Selvinix.Utilities;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.ViewModels
{
    /// <summary>
    /// Represents a single Sensor.
    /// </summary>
    internal class SensorViewModel : BaseViewModel<Sensor, Sensor>, ISelectable, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// History of received data packages with local timestamps; DataPoints gives read-only
        /// access to it and Data reads its last entry.
        /// </summary>
        private readonly LimitedObservableCollection<DataPoint<DateTime, SensorDataViewModel>> _data = new LimitedObservableCollection<DataPoint<DateTime, SensorDataViewModel>>(30);

        #endregion

        #region Constructors

        /// <summary>
        /// Initialized a new instance of the <see cref="SensorViewModel"/> class.
        /// </summary>
        /// <param name="sensor">The <see cref="Sensor"/> that the <see cref="SensorViewModel"/> shall wrap.</param>
        /// <param name="communicationService">The <see cref="ICommunicationService"/> of the SDI-Software.</param>
        public SensorViewModel(Sensor sensor, ICommunicationService communicationService)
            : base(sensor)
        {
            if (sensor == null)
                throw new ArgumentNullException(nameof(sensor));

            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));

            // The handler is attached before the first Add below, so adding the initial entry
            // already raises a change for Data.
            _data.CollectionChanged += Data_CollectionChanged;

            ModelObject.PropertyChanged += ModelObject_PropertyChanged;

            // The read-only wrapper gets the same collection, so bindings to DataPoints follow
            // later additions.
            DataPoints = new ReadOnlyLimitedObservableCollection<DataPoint<DateTime, SensorDataViewModel>>(_data);
            // The history is seeded with the sensor's current data, but the chart series are not,
            // so they start empty until the first Data change.
            _data.Add(new DataPoint<DateTime, SensorDataViewModel>(DateTime.Now, new SensorDataViewModel(sensor.Data)));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Triggers the model object to read it's data.
        /// </summary>
        public Task RefreshAsync()
        {
            return ModelObject.RefreshAsync();
        }

        /// <summary>
        /// Triggers the model object to read it's sensor specific data.
        /// </summary>
        public Task RefreshDataAsync()
        {
            return ModelObject.RefreshDataAsync();
        }

        public Task RefreshOpeningCountAsync()
        {
            return ModelObject.RefreshOpeningCountAsync();
        }

        public Task ResetOpeningCountAsync()
        {
            return ModelObject.ResetOpeningCountAsync();
        }

        /// <summary>
        /// Maps model property names to the same-named properties here; names not listed are
        /// ignored.
        /// </summary>
        private void ModelObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Sensor.Name))
            {
                OnPropertyChanged(nameof(Name));
            }
            else if (e.PropertyName == nameof(Sensor.Position))
            {
                OnPropertyChanged(nameof(Position));
            }
            else if (e.PropertyName == nameof(Sensor.Openings))
            {
                OnPropertyChanged(nameof(Openings));
            }
            else if (e.PropertyName == nameof(Sensor.Data))
            {
                // Timestamps come from the local clock when the event arrives, not from the
                // device.
                var newData = new DataPoint<DateTime, SensorDataViewModel>(DateTime.Now, new SensorDataViewModel(ModelObject.Data));
                _data.Add(newData);
                // The chart points reuse the history entry's timestamp; the series keep only 10
                // points while the history keeps 30 entries.
                SupplyVoltageChartValues.Add(new DateTimePoint(newData.Key, newData.Value.SupplyVoltage));
                TemperatureChartValues.Add(new DateTimePoint(newData.Key, newData.Value.Temperature));
            }
            else if (e.PropertyName == nameof(Sensor.IsPreviousSensorOpen))
            {
                OnPropertyChanged(nameof(IsPreviousSensorOpen));
            }
            else if (e.PropertyName == nameof(Sensor.HasNextSensorOssdError))
            {
                OnPropertyChanged(nameof(HasNextSensorOssdError));
            }
            else if (e.PropertyName == nameof(Sensor.IsOpen))
            {
                OnPropertyChanged(nameof(IsOpen));
            }
            else if (e.PropertyName == nameof(Sensor.IsLoaded))
            {
                OnPropertyChanged(nameof(IsLoaded));
            }
            else if (e.PropertyName == nameof(Sensor.HasLoadingError))
            {
                OnPropertyChanged(nameof(HasLoadingError));
            }
        }

        private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Data));
        }

        #endregion

        #region Properties
#pragma warning disable CC0091 // Use static method
        /// <summary>
        /// X values are DateTime ticks, so the axis step is ten seconds in ticks (100,000,000).
        /// </summary>
        public long XAxisSteps { get; } = TimeSpan.FromSeconds(10).Ticks;

        public LimitedChartValues<DateTimePoint> SupplyVoltageChartValues { get; } = new LimitedChartValues<DateTimePoint>(10);

        public LimitedChartValues<DateTimePoint> TemperatureChartValues { get; } = new LimitedChartValues<DateTimePoint>(10);

        /// <summary>
        /// Gets the ID of the ISD sensor.
        /// </summary>
        public byte ID => ModelObject.ID;

        /// <summary>
        /// Gets or sets the name of the sensor.
        /// </summary>
        public string Name
        {
            get
            {
                // The default name depends on the device type decoded from the current data.
                if (string.IsNullOrEmpty(ModelObject.Name))
                {
                    var data = ModelObject.Data;

                    var device = data.GetDevice();

                    // IDs are shown one-based, with the sensor ID padded to two digits; circuit ID
                    // 0 and sensor ID 4 give "1" and "05".
                    if (device == Enumerations.Device.EmergencyStopPattern)
                        return Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Emergency stop patterns.Name",
                            "circuitID", $"{ModelObject.Circuit.ID + 1}", "sensorID", $"{ID + 1:00}");

                    return Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Default patterns.Name",
                        "circuitID", $"{ModelObject.Circuit.ID + 1}", "sensorID", $"{ID + 1:00}");
                }

                return ModelObject.Name;
            }

            set
            {
                // Compares with the displayed name, which may be the default text; assigning that
                // same text changes nothing, while assigning an empty string stores it and the
                // default text appears again.
                if (Name != value)
                {
                    ModelObject.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Gets or sets the position of the sensor.
        /// </summary>
        public string Position
        {
            get
            {
                // Unlike Name, the default position text does not depend on the device type.
                if (string.IsNullOrEmpty(ModelObject.Position) == false)
                    return ModelObject.Position;

                return Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Default patterns.Position",
                    "circuitID", $"{ModelObject.Circuit.ID + 1}", "sensorID", $"{ID + 1:00}");
            }

            set
            {
                if (Position != value)
                {
                    ModelObject.Position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }

        public uint Openings => ModelObject.Openings;

        /// <summary>
        /// Null while the history is empty, otherwise the most recently added package.
        /// </summary>
        public SensorDataViewModel Data => _data?.LastOrDefault()?.Value;

        public ReadOnlyLimitedObservableCollection<DataPoint<DateTime, SensorDataViewModel>> DataPoints { get; }

        public Func<double, string> XAxisLabelFormatter =>
            value =>
            {
                // The negated comparison also rejects NaN, not only negative values, and returns
                // an empty label.
                if (!(value >= 0)) return string.Empty;
                // The axis value is a tick count, matching the DateTimePoint keys added to the
                // chart series.
                var dateTime = new DateTime((long)value);
                return dateTime.ToLongTimeString();
            };

        public Func<double, string> SupplyVoltageYAxisLabelFormatter =>
            value =>
            {
                return $"{value:N1} V"; //add space between value and symbol
            };

        public Func<double, string> TemperatureYAxisLabelFormatter =>
            value =>
            {
                return $"{value:N1}°C"; //get rid of space between value and symbol
            };

        /// <summary>
        /// Gets whether the sensor is open.
        /// </summary>
        public bool IsOpen => ModelObject.IsOpen;

        /// <summary>
        /// Gets whether the previous sensor is open.
        /// </summary>
        public bool IsPreviousSensorOpen => ModelObject.IsPreviousSensorOpen;

        /// <summary>
        /// Gets whether the next sensor had an error.
        /// </summary>
        public bool HasNextSensorOssdError => ModelObject.HasNextSensorOssdError;

        /// <summary>
        /// Gets whether the sensor has been successfully loaded.
        /// </summary>
        public bool IsLoaded => ModelObject.IsLoaded;

        /// <summary>
        /// Gets whether an error occured while loading the sensor.
        /// </summary>
        public bool HasLoadingError => ModelObject.HasLoadingError;
#pragma warning restore CC0091 // Use static method
        #endregion

        #region Implementation of ISelectable

        private bool _isSelected;

        /// <summary>
        /// Gets or sets whether the element is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                // The staleness check runs only when SetProperty reports a change and the history
                // has at least one entry.
                if (SetProperty(ref _isSelected, value) && _data.Any())
                {
                    // Limit is the history capacity (30), used here as seconds: if the newest
                    // sample is 30 seconds old, for example received at 12:00:00 and selected at
                    // 12:00:45, both chart series are cleared; the history itself is kept.
                    if (_data.Last().Key.AddSeconds(_data.Limit) < DateTime.Now)
                    {
                        SupplyVoltageChartValues.Clear();
                        TemperatureChartValues.Clear();
                    }
                }

                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Set once in the constructor, where null is rejected.
        /// </summary>
        protected ICommunicationService CommunicationService { get; }
    }
}
