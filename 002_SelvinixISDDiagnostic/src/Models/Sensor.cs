using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.ISD.Diagnostic.Structures;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Models
{
    /// <summary>
    /// A sensor in a circuit: its texts, its live data and its door open count.
    /// </summary>
    public class Sensor : BaseModel<Sensor>, IClonable<Sensor>
    {
        protected readonly EditableValue<string> _name = new EditableValue<string>() { OriginalValue = string.Empty };
        protected readonly EditableValue<string> _position = new EditableValue<string>() { OriginalValue = string.Empty };

        private SensorData _data;
        private uint _openings;
        private bool _isLoaded;
        private bool _hasLoadingError;
        private bool _isPreviousSensorOpen;
        private bool _hasNextSensorOssdError;

        /// <summary>
        /// The neighbours in the chain, found by <see cref="Init"/>; null at either end.
        /// </summary>
        private Sensor _previousSensor;
        private Sensor _nextSensor;

        #region Constructors

        /// <summary>
        /// Reads nothing from the device; callers refresh the sensor themselves.
        /// </summary>
        public Sensor(byte id, Circuit circuit, ICommunicationService communicationService)
            : base(communicationService)
        {
            // The id is zero-based, so valid values run from 0 to
            // Bounds.MaximumSensorCountPerCircuit - 1.
            if (id >= Bounds.MaximumSensorCountPerCircuit)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            this.ID = id;
            this.Circuit = circuit ?? throw new ArgumentNullException(nameof(circuit));

            // IsDirty is only recomputed through these subscriptions, as in Circuit.
            this._name.PropertyChanged += this.EditableValue_PropertyChanged;
            this._position.PropertyChanged += this.EditableValue_PropertyChanged;
        }

        #endregion Constructors

        #region Properties

        public byte ID { get; }

        public Circuit Circuit { get; }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name.Value = value;
                this.OnPropertyChanged(nameof(Name));
            }
        }

        public string Position
        {
            get
            {
                return this._position;
            }
            set
            {
                this._position.Value = value;
                this.OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>
        /// The last data packet read; "Data" is raised for every packet, even an unchanged one.
        /// </summary>
        public SensorData Data
        {
            get
            {
                return this._data;
            }
        }

        /// <summary>
        /// The door open count.
        /// </summary>
        public uint Openings
        {
            get
            {
                return this._openings;
            }
            private set
            {
                this.SetProperty(ref this._openings, value);
            }
        }

        /// <summary>
        /// Open means no actuator is detected (<see cref="DiagnosticFlags.TriggerDetected"/> not set).
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return !this._data.DiagnosticData.HasFlag(DiagnosticFlags.TriggerDetected);
            }
        }

        /// <summary>
        /// The sensor before this one in the chain is open; false for the first sensor.
        /// </summary>
        public bool IsPreviousSensorOpen
        {
            get
            {
                return this._isPreviousSensorOpen;
            }
            private set
            {
                this.SetProperty(ref this._isPreviousSensorOpen, value);
            }
        }

        /// <summary>
        /// The sensor after this one in the chain reports an OSSD diagnosis error; false for the
        /// last sensor.
        /// </summary>
        public bool HasNextSensorOssdError
        {
            get
            {
                return this._hasNextSensorOssdError;
            }
            private set
            {
                this.SetProperty(ref this._hasNextSensorOssdError, value);
            }
        }

        /// <summary>
        /// The last refresh succeeded.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return this._isLoaded;
            }
            private set
            {
                this.SetProperty(ref this._isLoaded, value);
            }
        }

        /// <summary>
        /// The last refresh failed.
        /// </summary>
        public bool HasLoadingError
        {
            get
            {
                return this._hasLoadingError;
            }
            private set
            {
                this.SetProperty(ref this._hasLoadingError, value);
            }
        }

        #endregion Properties

        #region Methods

        public override string ToString()
        {
            // Displayed numbers are one-based, as in Circuit.
            return string.Format("Sensor {0} in Diagnosekreis {1}", this.ID + 1, this.Circuit.ID + 1);
        }

        public override bool Equals(object obj)
        {
            var sensor = obj as Sensor;
            return sensor != null
                && this.ID == sensor.ID
                && this.Name == sensor.Name
                && this.Position == sensor.Position
                && Equals(this.Circuit, sensor.Circuit);
        }

        public override int GetHashCode()
        {
            // Circuit.GetHashCode hashes its sensors, so calling it here would recurse.
            var hashCode = HashCode.Of(this.ID);
            hashCode = hashCode.And(this.Name);
            hashCode = hashCode.And(this.Position);
            return hashCode.And(this.Circuit.GetHashCodeCalledFromSensor());
        }

        /// <summary>
        /// Finds the neighbours (ID - 1 and ID + 1) in <see cref="Circuit.Sensors"/> and follows
        /// their data from now on, for <see cref="IsPreviousSensorOpen"/> and
        /// <see cref="HasNextSensorOssdError"/>. Calling it again finds the neighbours anew.
        /// </summary>
        public void Init()
        {
            if (this._previousSensor != null)
            {
                this._previousSensor.PropertyChanged -= this.Neighbour_PropertyChanged;
            }

            if (this._nextSensor != null)
            {
                this._nextSensor.PropertyChanged -= this.Neighbour_PropertyChanged;
            }

            var sensors = this.Circuit.Sensors.ToArray();
            this._previousSensor = sensors.FirstOrDefault(s => s.ID == this.ID - 1);
            this._nextSensor = sensors.FirstOrDefault(s => s.ID == this.ID + 1);

            if (this._previousSensor != null)
            {
                this._previousSensor.PropertyChanged += this.Neighbour_PropertyChanged;
            }

            if (this._nextSensor != null)
            {
                this._nextSensor.PropertyChanged += this.Neighbour_PropertyChanged;
            }

            this.UpdateNeighbourFlags();
        }

        #region Working with the device

        /// <summary>
        /// Reads the data packet of the sensor. A timeout comes out as <see cref="TimeoutException"/>.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            var data = await this.CommunicationService.GetSensorDataAsync(
                new SensorDataReadRequest
                {
                    CircuitNumber = this.Circuit.ID,
                    SensorNumber = this.ID
                }).ConfigureAwait(false);

            this.SetData(data);
        }

        /// <summary>
        /// Reads the door open count into <see cref="Openings"/>.
        /// </summary>
        public async Task RefreshOpeningCountAsync()
        {
            this.Openings = await this.CommunicationService.GetDoorOpenCountAsync(
                new DoorOpenCountReadRequest
                {
                    CircuitNumber = this.Circuit.ID,
                    SensorNumber = this.ID
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Resets the door open count on the device and reads it again.
        /// </summary>
        public async Task ResetOpeningCountAsync()
        {
            this.Log(LogLevel.Information, $"Setze Öffnungsanzahl von {this} zurück");
            await this.CommunicationService.SendRequestAsync(
                new DoorOpenCountResetRequest
                {
                    CircuitNumber = this.Circuit.ID,
                    SensorNumber = this.ID
                }).ConfigureAwait(false);

            await this.RefreshOpeningCountAsync().ConfigureAwait(false);
        }

        protected override async Task CommitAsyncInternal(IProgress<double> progress)
        {
            // As in Circuit: each field is written only when it has pending changes, and
            // ApplyChanges runs only after its send returns.
            if (this._name.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Name von {this}");
                await this.CommunicationService.SendRequestAsync(
                    new SensorNameWriteRequest
                    {
                        CircuitNumber = this.Circuit.ID,
                        SensorNumber = this.ID,
                        Name = this.Name
                    }).ConfigureAwait(false);

                this._name.ApplyChanges();
            }

            progress?.Report(0.5);

            if (this._position.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Position von {this}");
                await this.CommunicationService.SendRequestAsync(
                    new SensorPositionWriteRequest
                    {
                        CircuitNumber = this.Circuit.ID,
                        SensorNumber = this.ID,
                        Position = this.Position
                    }).ConfigureAwait(false);

                this._position.ApplyChanges();
            }

            progress?.Report(1);
        }

        /// <summary>
        /// Reads name, position, data and door open count. Sets <see cref="IsLoaded"/> on success;
        /// on failure sets <see cref="HasLoadingError"/> and rethrows.
        /// </summary>
        protected override async Task RefreshAsyncInternal(IProgress<double> progress)
        {
            this.HasLoadingError = false;

            try
            {
                string name = await this.CommunicationService.GetStringAsync(
                    new SensorNameReadRequest
                    {
                        CircuitNumber = this.Circuit.ID,
                        SensorNumber = this.ID
                    }).ConfigureAwait(false);
                // Blank replies become string.Empty, and the loaded value becomes the new
                // original, so a fresh read is no unsaved edit.
                this.Name = string.IsNullOrWhiteSpace(name) ? string.Empty : name;
                this._name.ApplyChanges();

                this.Log(LogLevel.Debug, $"{this} heißt '{this.Name}'.");
                progress?.Report(0.25);

                string position = await this.CommunicationService.GetStringAsync(
                    new SensorPositionReadRequest
                    {
                        CircuitNumber = this.Circuit.ID,
                        SensorNumber = this.ID
                    }).ConfigureAwait(false);
                this.Position = string.IsNullOrWhiteSpace(position) ? string.Empty : position;
                this._position.ApplyChanges();

                this.Log(LogLevel.Debug, $"{this} steht an Position '{this.Position}'.");
                progress?.Report(0.5);

                await this.RefreshDataAsync().ConfigureAwait(false);
                progress?.Report(0.75);

                await this.RefreshOpeningCountAsync().ConfigureAwait(false);

                this.IsLoaded = true;
                progress?.Report(1);
            }
            catch (Exception)
            {
                this.IsLoaded = false;
                this.HasLoadingError = true;
                throw;
            }
        }

        protected override Task RevertAsyncInternal()
        {
            this._name.Revert();
            this._position.Revert();

            // A null property name signals that every property may have changed.
            this.OnPropertyChanged(null);

            return Task.FromResult(0);
        }

        #endregion Working with the device

        #region Versioning

        public override void Update(Sensor data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The copied texts become the baseline, so the update does not leave the sensor dirty.
            this.Name = data.Name;
            this._name.ApplyChanges();
            this.Position = data.Position;
            this._position.ApplyChanges();
        }

        private void UpdateIsDirty()
        {
            this.IsDirty = this._name.HasChanges ||
                this._position.HasChanges;
        }

        #endregion Versioning

        /// <summary>
        /// Copies ID, circuit, communication service, texts (as the clone's baseline) and the last
        /// read data and door open count; nothing is read from the device.
        /// </summary>
        public Sensor Clone()
        {
            var clone = new Sensor(this.ID, this.Circuit, this.CommunicationService)
            {
                Name = this.Name,
                Position = this.Position
            };

            clone._name.ApplyChanges();
            clone._position.ApplyChanges();

            clone._data = this._data;
            clone._openings = this._openings;
            clone._isLoaded = this._isLoaded;
            clone._hasLoadingError = this._hasLoadingError;

            return clone;
        }

        object IClonable.Clone()
        {
            return this.Clone();
        }

        private void SetData(SensorData data)
        {
            var wasOpen = this.IsOpen;

            this._data = data;
            this.OnPropertyChanged(nameof(Data));

            if (wasOpen != this.IsOpen)
            {
                this.OnPropertyChanged(nameof(IsOpen));
            }
        }

        private void UpdateNeighbourFlags()
        {
            this.IsPreviousSensorOpen = this._previousSensor?.IsOpen ?? false;
            this.HasNextSensorOssdError = this._nextSensor?.Data.DiagnosticData.HasFlag(DiagnosticFlags.OssdDiagnosisError) ?? false;
        }

        #endregion Methods

        #region Event handlers

        private void EditableValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EditableValue<object>.HasChanges))
            {
                this.UpdateIsDirty();
            }
        }

        private void Neighbour_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(Data))
            {
                this.UpdateNeighbourFlags();
            }
        }

        #endregion Event handlers
    }
}
