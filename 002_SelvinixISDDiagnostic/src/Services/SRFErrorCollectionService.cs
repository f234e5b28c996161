/*
 * Watches sensor data and the SCR service data for error outputs, and raises an event when a
 * non-zero error pair differs from the last one seen. Start attaches handlers to each sensor's
 * PropertyChanged and to DataRefreshService.ScrServiceDataReceived, and Stop detaches them. Both
 * methods and both handlers synchronize on one lock object. Sensor records are kept in a
 * dictionary under a packed circuit/sensor key, and the SCR record is kept in a single field.
 * GetRecords does not use these stored records and reads the sensors' current data directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Services
{
    public class SRFErrorCollectionService
    {
        /// <summary>
        /// Read outside the lock at the top of Start, Stop and both handlers, but only written
        /// inside it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Last record seen for each sensor, keyed by (circuit ID &lt;&lt; 5) | sensor ID. It is
        /// emptied on Start and Stop, so after a restart the first data of each sensor counts as a
        /// change.
        /// </summary>
        private readonly Dictionary<byte, SRFErrorRecord> _errors = new Dictionary<byte, SRFErrorRecord>();
        /// <summary>
        /// Last SCR error pair seen. Unlike _errors, Start and Stop do not reset it.
        /// </summary>
        private SRFErrorRecord _scrError = new SRFErrorRecord();
        private Object _actionLock = new object();

        public SRFErrorCollectionService(IEnumerable<Circuit> circuits, DataRefreshService dataRefreshService)
        {
            Circuits = circuits ?? throw new ArgumentNullException("circuits");
            this.DataRefreshService = dataRefreshService ?? throw new ArgumentNullException("dataRefreshService");
        }

        public void Start()
        {
            // A repeated call while running returns early, so the handlers are not attached a
            // second time.
            if(_isRunning) { return; }

            lock(_actionLock)
            {
                _isRunning = true;

                // Cleanup internal storage
                _errors.Clear();

                // Only the sensors present in Circuits at this moment are subscribed. Stop walks
                // the same collection to detach them.
                foreach(Circuit circuit in Circuits)
                {
                    foreach(Sensor sensor in circuit.Sensors)
                    {
                        sensor.PropertyChanged += Sensor_PropertyChanged;
                    }
                }

                DataRefreshService.ScrServiceDataReceived += DataRefreshService_ScrServiceDataReceived;
            }

            this.Log(LogLevel.Debug, "Gestartet");
        }

        public void Stop()
        {
            if(!_isRunning) { return; }

            lock(_actionLock)
            {
                foreach(Circuit circuit in Circuits)
                {
                    foreach(Sensor sensor in circuit.Sensors)
                    {
                        sensor.PropertyChanged -= Sensor_PropertyChanged;
                    }
                }
                DataRefreshService.ScrServiceDataReceived -= DataRefreshService_ScrServiceDataReceived;

                _isRunning = false;

                // Cleanup internal storage
                _errors.Clear();
            }

            this.Log(LogLevel.Debug, "Gestoppt");
        }

        public IEnumerable<SRFErrorRecord> GetRecords()
        {
            // Deferred LINQ query, so each enumeration reads sensor.Data anew. A sensor appears
            // only when at least one of its two error outputs is non-zero.
            return Circuits.SelectMany(
                circuit => circuit.Sensors.Select(
                    sensor => new SRFErrorRecord
                        {
                            CircuitNumber = circuit.ID,
                            SensorNumber = sensor.ID,
                            ErrorOutputA = sensor.Data.SRFErrorA,
                            ErrorOutputB = sensor.Data.SRFErrorB
                        })).Where(record => record.ErrorOutputA != 0 || record.ErrorOutputB != 0);
        }

        protected IEnumerable<Circuit> Circuits { get; }

        protected DataRefreshService DataRefreshService { get; }

        private void Sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the Data property matters; all other property changes are ignored.
            if (e.PropertyName != nameof(Models.Sensor.Data))
                return;

            if (!_isRunning)
                return;

            lock (_actionLock)
            {
                // The cast holds because Start attaches this handler only to Sensor instances.
                var sensor = (Sensor)sender;

                // Packs circuit and sensor into one dictionary key: circuit 2 and sensor 3 give (2
                // << 5) | 3 = 67.
                var circuitID = (byte)((sensor.Circuit.ID << 5) | sensor.ID);

                var record = new SRFErrorRecord
                {
                    CircuitNumber = sensor.Circuit.ID,
                    SensorNumber = sensor.ID,
                    ErrorOutputA = sensor.Data.SRFErrorA,
                    ErrorOutputB = sensor.Data.SRFErrorB
                };

                // Do a check before an event is triggered.
                if (!_errors.ContainsKey(circuitID) || _errors[circuitID] != record)
                {
                    // Zero records are stored too. A sensor whose error clears and later comes
                    // back with the same codes therefore raises the event again.
                    _errors[circuitID] = record;

                    if (record.ErrorOutputA != 0 || record.ErrorOutputB != 0)
                    {
                        // Handlers run synchronously while _actionLock is held.
                        OnNewErrorDetected(record);

                        this.Log(LogLevel.Information, $"Neuer Fehler => {record}");
                    }
                }
            }
        }

        /// <summary>
        /// Same change detection as for sensors, but it compares against the single _scrError field
        /// and raises NewScrErrorDetected.
        /// </summary>
        private void DataRefreshService_ScrServiceDataReceived(object sender, ScrServiceData serviceData)
        {
            if (!_isRunning)
                return;

            lock (_actionLock)
            {
                var record = new SRFErrorRecord
                {
                    ErrorOutputA = serviceData.ErrorCodeA,
                    ErrorOutputB = serviceData.ErrorCodeB
                };

                // Do a check before an event is triggered.
                if (record != _scrError)
                {
                    _scrError = record;

                    if (record.ErrorOutputA != 0 || record.ErrorOutputB != 0)
                    {
                        OnNewScrErrorDetected(record);

                        this.Log(LogLevel.Information, $"Neuer Fehler => {record}");
                    }
                }
            }
        }

        /// <summary>
        /// Carries the circuit and sensor numbers of a sensor whose error pair changed to a
        /// non-zero value.
        /// </summary>
        public event EventHandler<SRFErrorRecord> NewErrorDetected;

        protected void OnNewErrorDetected(SRFErrorRecord errorRecord)
        {
            NewErrorDetected?.Invoke(this, errorRecord);
        }

        /// <summary>
        /// The SCR record sets only the two error outputs; its circuit and sensor numbers stay at
        /// their defaults.
        /// </summary>
        public event EventHandler<SRFErrorRecord> NewScrErrorDetected;

        protected void OnNewScrErrorDetected(SRFErrorRecord errorRecord)
        {
            NewScrErrorDetected?.Invoke(this, errorRecord);
        }
    }
}
