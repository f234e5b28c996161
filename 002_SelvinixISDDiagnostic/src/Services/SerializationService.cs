/*
 * Saves the IDs, names and position texts of circuits and sensors as indented UTF-8 XML, and loads
 * them back into a State object. Both public methods check their arguments synchronously and then
 * do the work on a thread-pool task. They report either success or the caught exception through a
 * TaskCompletionSource and return its task. Loading first rejects files whose circuit or sensor
 * counts or IDs break the Bounds limits, and then trims overlong strings to the Bounds lengths.
 * Callers therefore receive only checked, length-limited state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Models.SavedState;
using Selvinix.ISD.Core.Resources;
using Circuit = Selvinix.ISD.Diagnostic.Models.Circuit;
using Sensor = Selvinix.ISD.Diagnostic.Models.Sensor;

namespace Selvinix.ISD.Diagnostic.Services
{
    /// <summary>
    /// Serialisiert und deserialisiert die Kreis- und Sensorzustände in eine bzw. von einer Datei.
    /// </summary>
    public class SerializationService
    {
        /// <summary>
        /// Serialisiert asynchron die übergebenen Kreise <paramref name="circuits"/> in die angegebene Datei <paramref name="fileStream"/>.
        /// </summary>
        /// <param name="fileStream">Die zu beschreibende Datei.</param>
        /// <param name="circuits">Die zu serialisierenden Kreise.</param>
        /// <returns>Die <see cref="Task"/>.</returns>
        public Task SerializeAsync(Stream fileStream, IEnumerable<Models.Circuit> circuits)
        {
            // A null argument throws directly to the caller instead of faulting the returned task.
            if(fileStream == null) { throw new ArgumentNullException(nameof(fileStream)); }
            if(circuits == null) { throw new ArgumentNullException(nameof(circuits)); }

            // completionSource muss hier erstellt werden, damit die Exceptions aus dem Task (s. u.) auch ausgelöst werden.
            var completionSource = new TaskCompletionSource<int>();

            // The task from Task.Run is discarded. Callers see completion and failures only
            // through completionSource.Task.
            Task.Run(() =>
                     {
                         try
                         {
                             // Copies only IDs and text fields into the SavedState types. The
                             // projection enumerates circuits and their sensors on the pool
                             // thread, so these collections must not change until the returned
                             // task completes.
                             var serializationState = new State
                                                      {
                                                          Circuits = circuits.Select(c => new Models.SavedState.Circuit
                                                                                          {
                                                                                              ID = c.ID,
                                                                                              Name = c.Name,
                                                                                              Info = c.Info,
                                                                                              MachineName = c.MachineName,
                                                                                              MachinePosition = c.MachinePosition,
                                                                                              Sensors = c.Sensors.Select(s => new Models.SavedState.Sensor
                                                                                                                              {
                                                                                                                                  ID = s.ID,
                                                                                                                                  Name = s.Name,
                                                                                                                                  Position = s.Position
                                                                                                                              }).ToArray()
                                                                                          }).ToArray()
                                                      };

                             // No XML declaration is written; the encoding setting decides the
                             // bytes written to the stream.
                             var settings = new XmlWriterSettings
                                            {
                                                Encoding = System.Text.Encoding.UTF8,
                                                Indent = true,
                                                OmitXmlDeclaration = true
                                            };

                             // Disposing the writer flushes it. XmlWriterSettings.CloseOutput
                             // keeps its default of false, so the stream itself stays open for the
                             // caller to close.
                             using(XmlWriter xmlWriter = XmlWriter.Create(fileStream, settings))
                             {
                                 var serializer = new XmlSerializer(typeof(State));

                                 serializer.Serialize(xmlWriter, serializationState);
                             }

                             // result is not used
                             completionSource.SetResult(0);
                         }
                         catch(Exception exception)
                         {
                             // The exception is logged before the task is faulted, so it is
                             // recorded even if no caller awaits the task.
                             this.Log(exception, LogLevel.Exception);

                             completionSource.SetException(exception);
                         }
                         return;
                     });

            // Returns at once, possibly while the file is still being written.
            return completionSource.Task;
        }

        /// <summary>
        /// Deserialisiert asynchron die angegebene Datei <paramref name="fileStream"/> in ein <see cref="State"/>-Objekt.
        /// </summary>
        /// <param name="fileStream">Die zu lesende Datei.</param>
        /// <returns>Der <see cref="Task"/> für, '<see cref="Task{TResult}.Result"/>' ist die <see cref="State"/>.</returns>
        /// <exception cref="InvalidDataException">Die Datei ist nicht gültig.</exception>
        public Task<State> DeserializeAsync(Stream fileStream)
        {
            // As in SerializeAsync, a null stream throws synchronously rather than through the
            // task.
            if(fileStream == null) { throw new ArgumentNullException(nameof(fileStream)); }

            // Carries either the loaded State or the caught exception back to the caller.
            var completionSource = new TaskCompletionSource<State>();

            Task.Run(() =>
                     {
                         try
                         {
                             var serializer = new XmlSerializer(typeof(State));
                             // Reads from the stream's current position. Malformed or non-matching
                             // XML makes Deserialize throw, and the catch below turns that into a
                             // faulted task.
                             var deserializationState = (State)serializer.Deserialize(fileStream);

                             // Validation runs before trimming, so an invalid file is rejected
                             // before any of its strings are changed.
                             CheckCountsAndIDs(deserializationState);
                             StripLoadedStringsIfNeeded(deserializationState);

                             completionSource.SetResult(deserializationState);
                         }
                         catch(Exception exception)
                         {
                             this.Log(exception, LogLevel.Exception);

                             // InvalidDataException from the checks and serializer errors both
                             // reach the caller as a faulted task.
                             completionSource.SetException(exception);
                         }
                         return;
                     });

            return completionSource.Task;
        }

        /// <summary>
        /// Throws InvalidDataException on the first broken rule. It checks circuits before sensors,
        /// each in the order count, ID range, then ID uniqueness.
        /// </summary>
        private void CheckCountsAndIDs(State state)
        {
            if(state == null) { throw new ArgumentNullException(nameof(state)); }

            // More than MaximumCircuitCount entries are rejected even when every ID is valid.
            if(state.Circuits.Length > Bounds.MaximumCircuitCount)
            {
                throw new InvalidDataException(string.Format(LibResources.SerializationServiceTooManyCircuitsExceptionMessageString, Bounds.MaximumCircuitCount));
            }
            // Circuit IDs must lie between 0 and MaximumCircuitCount - 1.
            if(state.Circuits.Any(circuit => circuit.ID > Bounds.MaximumCircuitCount - 1))
            {
                throw new InvalidDataException(string.Format(LibResources.SerializationServiceTooHighCircuitIDExceptionMessageString, Bounds.MaximumCircuitCount - 1));
            }
            // Finds duplicates by comparing counts. IDs 0, 1, 1 give 2 distinct values for 3
            // entries, so the file is rejected.
            if(state.Circuits.Select(circuit => circuit.ID).Distinct().Count() != state.Circuits.Length)
            {
                throw new InvalidDataException(LibResources.SerializationServiceSameCircuitIDExceptionMessageString);
            }
            // Each circuit may hold at most MaximumSensorCountPerCircuit sensor entries.
            if(state.Circuits.Any(circuit => circuit.Sensors.Length > Bounds.MaximumSensorCountPerCircuit))
            {
                throw new InvalidDataException(string.Format(LibResources.SerializationServiceTooManySensorsExceptionMessageString, Bounds.MaximumSensorCountPerCircuit));
            }
            // In every circuit, sensor IDs must lie between 0 and MaximumSensorCountPerCircuit -
            // 1.
            if(state.Circuits.Any(circuit => circuit.Sensors.Any(sensor => sensor.ID > Bounds.MaximumSensorCountPerCircuit - 1)))
            {
                throw new InvalidDataException(string.Format(LibResources.SerializationServiceTooHighSensorIDExceptionMessageString, Bounds.MaximumSensorCountPerCircuit - 1));
            }
            // Sensor IDs need only be unique within their own circuit, so the same sensor ID may
            // appear in two different circuits.
            if(state.Circuits.Any(circuit => circuit.Sensors.Select(sensor => sensor.ID).Distinct().Count() != circuit.Sensors.Length))
            {
                throw new InvalidDataException(LibResources.SerializationServiceSameSensorIDExceptionMessageString);
            }
        }

        /// <summary>
        /// Changes the State in place. Strings at or under their Bounds length are left untouched;
        /// longer ones keep only their leading characters.
        /// </summary>
        private void StripLoadedStringsIfNeeded(State state)
        {
            if(state == null) { throw new ArgumentNullException(nameof(state)); }

            foreach(Models.SavedState.Circuit circuit in state.Circuits)
            {
                if(circuit.Name.Length > Bounds.MaximumCircuitNameLength)
                {
                    // With a limit of n, a name of n + 3 characters keeps its first n characters.
                    circuit.Name = circuit.Name.Substring(0, Bounds.MaximumCircuitNameLength);
                }
                if(circuit.Info.Length > Bounds.MaximumCircuitInfoLength)
                {
                    circuit.Info = circuit.Info.Substring(0, Bounds.MaximumCircuitInfoLength);
                }
                if(circuit.MachineName.Length > Bounds.MaximumMachineNameLength)
                {
                    circuit.MachineName = circuit.MachineName.Substring(0, Bounds.MaximumMachineNameLength);
                }
                if(circuit.MachinePosition.Length > Bounds.MaximumMachinePositionLength)
                {
                    circuit.MachinePosition = circuit.MachinePosition.Substring(0, Bounds.MaximumMachinePositionLength);
                }
                // Sensor names and positions are trimmed the same way, for every sensor of every
                // circuit.
                foreach(Models.SavedState.Sensor sensor in circuit.Sensors)
                {
                    if(sensor.Name.Length > Bounds.MaximumSensorNameLength)
                    {
                        sensor.Name = sensor.Name.Substring(0, Bounds.MaximumSensorNameLength);
                    }
                    if(sensor.Position.Length > Bounds.MaximumSensorPositionLength)
                    {
                        sensor.Position = sensor.Position.Substring(0, Bounds.MaximumSensorPositionLength);
                    }
                }
            }
        }
    }
}
