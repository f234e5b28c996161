/*
 * Models one diagnostic circuit of a device: its name, extra info, machine name, machine position
 * and the sensors it holds. Each text lives in an editable value that keeps a baseline beside a
 * pending edit. Setters change the edit, and any change to its HasChanges flag recomputes IsDirty.
 * CommitAsyncInternal sends only the edited texts to the device and then makes them the baseline;
 * RefreshAsyncInternal reads all four back as baseline; RevertAsyncInternal drops the edits.
 * RefreshSensorsAsync loads sensors through SensorService one call at a time, and Update and Clone
 * copy state between instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Services;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Models
{
    public class Circuit : BaseModel<Circuit>, IClonable<Circuit>
    {
        /// <summary>
        /// Convenience constructor that reads the circuit from the device on start, by passing
        /// refreshOnStart as true.
        /// </summary>
        public Circuit(byte id, ICommunicationService communicationService)
            : this(id, communicationService, true)
        {
        }

        /// <summary>
        /// Each editable text starts with an empty original value, so a new circuit has no null
        /// texts before its first refresh. The string properties return these fields through an
        /// implicit conversion to string.
        /// </summary>
        protected readonly EditableValue<string> _name = new EditableValue<string>() { OriginalValue = string.Empty };
        protected readonly EditableValue<string> _info = new EditableValue<string>() { OriginalValue = string.Empty };
        protected readonly EditableValue<string> _machineName = new EditableValue<string>() { OriginalValue = string.Empty };
        protected readonly EditableValue<string> _machinePosition = new EditableValue<string>() { OriginalValue = string.Empty };

        ///<summary>
        /// Diese Instanz verzögert den Start mehrerer gleichzeitiger RefreshSensors-Operationen auf diesem Diagnosekreis.
        /// 
        /// Hintergrund:
        /// Beim Ausführen mehrerer RefreshSensors-Operationen auf dem gleichen Diagnosekreis (wahrscheinlich extrem seltener Anwendungsfall)
        /// kann es zur Deadlocks kommen, falls zwei Sensoren sehr zur selben Zeit eingefügt werden und SensorModel-Schalter eine Kopie dieser hält.
        /// Wenn zwei parallel laufende RefreshSensors-Operationen auf dem Diagnosekreis die RefreshAsync-Methoden auf Sensoren aufrufen,
        /// und beide innerhalb desselben Diagnosekreises sind, kann es zu einem Deadlock kommen, falls in einem der
        /// RefreshAsync-Aufrufen ein Sensor in eine der Observable-Collections eingesetzt wird (erstellt intern immer einen Clone; dieser
        /// Clone braucht wegen der direkten Inserts eine unzulässige Sperre).
        /// 
        /// globale Semaphoren in den Sensoren bringen da nichts, es geht rein um Bedienfehler bei der erstmaligen Erhebung bei 
        /// sehr schnellem Klicken auf den "Alles Laden"-Button und wahrscheinlich auch nur bei debug-build.
        /// </summary>
        private readonly SemaphoreSlim _sensorRefreshSemaphore = new SemaphoreSlim(1, 1);

        #region Properties

        /// <summary>
        /// Filled by RefreshSensorsAsync, Update and Clone; the UI can observe additions and
        /// removals.
        /// </summary>
        public ObservableCollection<Sensor> Sensors { get; } = new ObservableCollection<Sensor>();

        public byte ID { get; }

        /// <summary>
        /// Setting the text only changes the pending value. The setter raises notifications for
        /// both Name and NameChanges so bindings on the text and on its change state both update.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name.Value = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(NameChanges));
            }
        }
        /// <summary>
        /// Exposes the same editable value as Name, typed as ICanHaveChanges, so callers can see
        /// whether the name differs from its baseline.
        /// </summary>
        public ICanHaveChanges NameChanges
        {
            get
            {
                return _name;
            }
        }

        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info.Value = value;
                OnPropertyChanged(nameof(Info));
                OnPropertyChanged(nameof(InfoChanges));
            }
        }
        public ICanHaveChanges InfoChanges
        {
            get
            {
                return _info;
            }
        }

        public string MachineName
        {
            get
            {
                return _machineName;
            }
            set
            {
                _machineName.Value = value;
                OnPropertyChanged(nameof(MachineName));
                OnPropertyChanged(nameof(MachineNameChanges));
            }
        }
        public ICanHaveChanges MachineNameChanges
        {
            get
            {
                return _machineName;
            }
        }

        public string MachinePosition
        {
            get
            {
                return this._machinePosition;
            }
            set
            {
                this._machinePosition.Value = value;
                this.OnPropertyChanged(nameof(MachinePosition));
                this.OnPropertyChanged(nameof(MachinePositionChanges));
            }
        }
        public ICanHaveChanges MachinePositionChanges
        {
            get
            {
                return this._machinePosition;
            }
        }
        #endregion Properties


        #region Constructors

        public Circuit(byte id, ICommunicationService communicationService, bool refreshOnStart)
            : base(communicationService, refreshOnStart)
        {
            // IDs are zero-based, so the valid range is 0 up to Bounds.MaximumCircuitCount minus
            // one; anything at or above the bound throws before any state is set.
            if (id >= Bounds.MaximumCircuitCount)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            ID = id;

            // All four editable values feed one handler, which keeps IsDirty in step with
            // whichever field changes.
            this._name.PropertyChanged += this.EditableValue_PropertyChanged;
            this._info.PropertyChanged += this.EditableValue_PropertyChanged;
            this._machineName.PropertyChanged += this.EditableValue_PropertyChanged;
            this._machinePosition.PropertyChanged += this.EditableValue_PropertyChanged;
        }

        #endregion Constructors

        #region Methods

        public override string ToString()
        {
            // ID is zero-based but shown one-based, so ID 0 prints as "Diagnosekreis 1".
            return string.Format("Diagnosekreis {0}", this.ID + 1);
        }

        public override bool Equals(object obj)
        {
            var circuit = obj as Circuit;
            // Sensors is compared with the default comparer for ObservableCollection, which does
            // not override Equals, so that part holds only when both circuits share the same
            // collection instance.
            return circuit != null
                && this.ID == circuit.ID
                && this.Name == circuit.Name
                && this.Info == circuit.Info
                && this.MachineName == circuit.MachineName
                && this.MachinePosition == circuit.MachinePosition
                && EqualityComparer<ObservableCollection<Sensor>>.Default.Equals(this.Sensors, circuit.Sensors);
        }

        public override int GetHashCode()
        {
            // Combines ID, the four texts and then each sensor in order, using the HashCode helper
            // from Selvinix.Utilities.
            var hashCode = HashCode.Of(this.ID);
            hashCode = hashCode.And(this.Name);
            hashCode = hashCode.And(this.Info);
            hashCode = hashCode.And(this.MachineName);
            hashCode = hashCode.And(this.MachinePosition);
            return hashCode.AndEach(this.Sensors);
        }

        /// <summary>
        /// Kann NICHT in <see cref="GetHashCode"/> umgeleitet werden, da sonst eine Endlosschleife entsteht.
        /// Wird nur für <see cref="Sensor.GetHashCode"/> benötigt, weil sonst der Sequence-Locator nicht gefunden wird.
        /// </summary>
        internal int GetHashCodeCalledFromSensor()
        {
            var hashCode = HashCode.Of(this.ID);
            hashCode = hashCode.And(this.Name);
            hashCode = hashCode.And(this.Info);
            hashCode = hashCode.And(this.MachineName);
            return hashCode.And(this.MachinePosition);
        }


        #region Working with the device

        protected override async Task CommitAsyncInternal(IProgress<double> progress)
        {
            // Each field is written only if it has a pending edit. ApplyChanges runs only after
            // the send completes, so if a send throws, that field stays dirty and the fields after
            // it are not written.
            if (this._name.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Name von Diagnosekreis {this.ID + 1}");
                await this.CommunicationService.SendRequestAsync(
                    new CircuitNameWriteRequest
                    {
                        CircuitNumber = this.ID,
                        Name = this.Name
                    }).ConfigureAwait(false);

                this._name.ApplyChanges();
            }

            // Progress advances by a quarter after each field, whether or not that field was sent,
            // so the steps stay even.
            progress?.Report(0.25);

            if (this._info.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Zusatzinformationen von Diagnosekreis {this.ID + 1}");
                await this.CommunicationService.SendRequestAsync(
                    new CircuitInfoWriteRequest
                    {
                        CircuitNumber = this.ID,
                        Info = this.Info
                    }).ConfigureAwait(false);

                this._info.ApplyChanges();
            }

            progress?.Report(0.5);

            if (this._machineName.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Maschinenname von Diagnosekreis {this.ID + 1}");
                await this.CommunicationService.SendRequestAsync(
                    new MachineNameWriteRequest
                    {
                        CircuitNumber = this.ID,
                        Name = this.MachineName
                    }).ConfigureAwait(false);

                this._machineName.ApplyChanges();
            }

            progress?.Report(0.75);

            if (this._machinePosition.HasChanges)
            {
                this.Log(LogLevel.Information, $"Schreibe Maschinenposition von Diagnosekreis {this.ID + 1}");
                await this.CommunicationService.SendRequestAsync(
                    new MachinePositionWriteRequest
                    {
                        CircuitNumber = this.ID,
                        Position = this.MachinePosition
                    }).ConfigureAwait(false);

                this._machinePosition.ApplyChanges();
            }

            progress?.Report(1);
        }

        protected override async Task RefreshAsyncInternal(IProgress<double> progress)
        {
            string name = await this.CommunicationService.GetStringAsync(
                new CircuitNameReadRequest
                {
                    CircuitNumber = this.ID
                }).ConfigureAwait(false);
            // Null or whitespace-only answers are stored as an empty string. ApplyChanges then
            // makes the read value the baseline, so a refresh does not leave a pending edit and
            // IsDirty falls back to false for this field.
            this.Name = string.IsNullOrWhiteSpace(name) ? string.Empty : name;
            this._name.ApplyChanges();

            this.Log(LogLevel.Debug, $"Diagnosekreis {this.ID + 1} heißt '{this.Name}'.");
            progress?.Report(0.25);

            string info = await this.CommunicationService.GetStringAsync(
                new CircuitInfoReadRequest
                {
                    CircuitNumber = this.ID
                }).ConfigureAwait(false);
            this.Info = string.IsNullOrWhiteSpace(info) ? string.Empty : info;
            this._info.ApplyChanges();

            this.Log(LogLevel.Debug, $"Diagnosekreis {this.ID + 1} hat folgende Zusatzinformationen: {this.Info}");
            progress?.Report(0.5);

            string machineName = await this.CommunicationService.GetStringAsync(
                new MachineNameReadRequest
                {
                    CircuitNumber = this.ID
                }).ConfigureAwait(false);
            this.MachineName = string.IsNullOrWhiteSpace(machineName) ? string.Empty : machineName;
            this._machineName.ApplyChanges();

            this.Log(
                LogLevel.Debug,
                $"Die Maschine von Diagnosekreis {this.ID + 1} heißt '{this.MachineName}'.");
            progress?.Report(0.75);

            string machinePosition = await this.CommunicationService.GetStringAsync(
                new MachinePositionReadRequest
                {
                    CircuitNumber = this.ID
                }).ConfigureAwait(false);
            this.MachinePosition = string.IsNullOrWhiteSpace(machinePosition) ? string.Empty : machinePosition;
            this._machinePosition.ApplyChanges();

            this.Log(
                LogLevel.Debug,
                $"Die Maschine von Diagnosekreis {this.ID + 1} steht an Position '{this.MachinePosition}'.");
            progress?.Report(1);
        }

        /// <summary>
        /// BeginTask runs before waiting on the semaphore, so a second caller is marked busy while
        /// it waits for the first to finish. The semaphore lets only one sensor load run at a time
        /// on this circuit.
        /// </summary>
        public async Task RefreshSensorsAsync(IProgress<double> progress = null)
        {
            BeginTask();
            progress?.Report(0);
            await _sensorRefreshSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // A new SensorService is created per call over the same communication service, and
                // its result is copied to an array so it is enumerated once.
                var sensors = await new SensorService(CommunicationService).GetSensorsAsync(this).ConfigureAwait(false);
                var sensorArray = sensors.ToArray();
                // The list is rebuilt only when the device reports a different number of sensors
                // than are held now. When the counts match, the existing sensors are kept even if
                // their IDs differ.
                if (sensorArray.Length != Sensors.Count)
                {
                    Sensors.Clear();
                    // Example: with 4 sensors each gets 0.25; the third starts at base 0.5, so
                    // when it reports 0.5 the caller sees 0.5 + 0.5 × 0.25 = 0.625. If the device
                    // reports none, the division gives infinity, but the loop never runs, so it is
                    // never used.
                    var progressPerSensor = 1.0 / sensorArray.Length;
                    var currentProgress = 0.0;
                    // Each sensor reports from the base it started at, so a late report from the
                    // previous sensor is not added on top of the next sensor's base.
                    Func<double, Progress<double>> sensorProgress = sensorBase => new Progress<double>(value => progress?.Report(sensorBase + value * progressPerSensor));
                    Sensor lastSensorInstance = null;

                    foreach (var sensor in sensorArray)
                    {
                        // Each sensor is added to the collection before it is refreshed, so it is
                        // already visible while it loads.
                        Sensors.Add(sensor);
                        await sensor.RefreshAsync(sensorProgress(currentProgress)).ConfigureAwait(false);
                        currentProgress += progressPerSensor;

                        // Init on a sensor is deferred until the next sensor has been added and
                        // refreshed; the last sensor gets its Init after the loop.
                        lastSensorInstance?.Init();
                        lastSensorInstance = sensor;
                    }
                    lastSensorInstance?.Init();
                }

                progress?.Report(1);
            }
            finally
            {
                // Release and EndTask run even when loading or refreshing a sensor throws, so
                // later calls are not blocked and the busy state ends.
                _sensorRefreshSemaphore.Release();
                EndTask();
            }
        }

        protected override Task RevertAsyncInternal()
        {
            // Each field returns to its baseline; nothing is sent to the device.
            this._name.Revert();
            this._info.Revert();
            this._machineName.Revert();
            this._machinePosition.Revert();

            // A null property name tells listeners that every property may have changed, so all
            // bindings re-read.
            this.OnPropertyChanged(null);

            // Reverting is synchronous, so an already completed task is returned.
            return Task.FromResult(0);
        }
        #endregion Working with the device

        #region Versioning
        /// <summary>
        /// Copies the four texts and makes each one the baseline, so the result is not dirty.
        /// Sensors are matched by ID: those in both are updated in place, new ones are added, and
        /// those missing from data are removed. Example: held IDs {1,2,3} and data IDs {2,3,4}
        /// update 2 and 3, add 4 and remove 1.
        /// </summary>
        public override void Update(Circuit data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            this.Name = data.Name;
            this._name.ApplyChanges();
            this.Info = data.Info;
            this._info.ApplyChanges();
            this.MachineName = data.MachineName;
            this._machineName.ApplyChanges();
            this.MachinePosition = data.MachinePosition;
            this._machinePosition.ApplyChanges();

            foreach (var sensor in data.Sensors)
            {
                var matchingSensor = this
                    .Sensors
                    .FirstOrDefault(s => s.ID == sensor.ID);

                if (matchingSensor != null)
                {
                    matchingSensor.Update(sensor);
                }
                else
                {
                    // A new sensor is built with this circuit as owner rather than reusing the one
                    // from data, then Init runs before Update copies its state.
                    var nativeSensor = new Sensor(
                        sensor.ID,
                        this,
                        this.CommunicationService);
                    nativeSensor.Init();
                    nativeSensor.Update(sensor);
                    this.Sensors.Add(nativeSensor);
                }
            }

            var sensorIDsToRemove = this
                .Sensors.Select(sensor => sensor.ID)
                .Except(data.Sensors.Select(sensor => sensor.ID));

            // The matches are copied to an array first because removing items while enumerating
            // the collection itself would throw.
            foreach (var sensor in this.Sensors.Where(sensor => sensorIDsToRemove.Contains(sensor.ID)).ToArray())
            {
                this.Sensors.Remove(sensor);
            }

            // Raised so bindings on Sensors refresh after the whole merge, in addition to the
            // collection's own change events.
            this.OnPropertyChanged(nameof(Sensors));
        }

        private void UpdateIsDirty()
        {
            // The circuit counts as dirty while any one of the four fields has a pending edit.
            this.IsDirty = this._name.HasChanges ||
                this._info.HasChanges ||
                this._machineName.HasChanges ||
                this._machinePosition.HasChanges;
        }
        #endregion Versioning

        [SuppressMessage("Usage", "CC0021:Use nameof", Justification = "Should be cloned")]
        public Circuit Clone()
        {
            // The clone is built with refreshOnStart false, so it is not read from the device.
            var clone = new Circuit(this.ID, this.CommunicationService, false)
            {
                Name = this.Name,
                Info = this.Info,
                MachineName = this.MachineName,
                MachinePosition = this.MachinePosition
            };

            // The copied texts become the clone's baseline, so a clone of a circuit with unsaved
            // edits holds those values as originals and is not dirty.
            clone._name.ApplyChanges();
            clone._info.ApplyChanges();
            clone._machineName.ApplyChanges();
            clone._machinePosition.ApplyChanges();

            foreach (var sensor in this.Sensors)
            {
                // Sensors are cloned one by one, so the clone does not share sensor objects with
                // this circuit.
                clone.Sensors.Add(sensor.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Explicit implementation of the non-generic interface that forwards to the typed Clone.
        /// </summary>
        object IClonable.Clone()
        {
            return this.Clone();
        }
        #endregion Methods

        #region Event handlers

        private void EditableValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only HasChanges notifications matter here; other property changes of the editable
            // values do not touch IsDirty.
            if (e.PropertyName == nameof(EditableValue<object>.HasChanges))
            {
                this.UpdateIsDirty();
            }
        }

        #endregion Event handlers
    }
}
