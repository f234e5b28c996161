using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Models;
using Unclassified.TxLib;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// Gives circuits and their sensors the default texts that the views show for blank texts
    /// and writes them to the device.
    /// </summary>
    public class CircuitAndSensorRenamer
    {
        /// <summary>
        /// Renames one circuit and its sensors.
        /// </summary>
        /// <param name="circuit">The live circuit model.</param>
        /// <param name="progress">Receives 0..1; a negative value reports a failure.</param>
        public Task RenameAsync(Circuit circuit, IProgress<double> progress)
        {
            return RenameAsync(new[] { circuit }, progress);
        }

        /// <summary>
        /// Renames the circuits and their sensors. The circuits are committed one after the other,
        /// each followed by its sensors.
        /// </summary>
        /// <param name="circuits">The live circuit models.</param>
        /// <param name="progress">Receives 0..1; a negative value reports a failure.</param>
        public async Task RenameAsync(IEnumerable<Circuit> circuits, IProgress<double> progress)
        {
            if (circuits == null)
                throw new ArgumentNullException(nameof(circuits));

            var circuitArray = circuits.ToArray();

            try
            {
                progress?.Report(0);

                // Each circuit commit and each sensor commit is one step; progress is reported
                // after each step.
                var stepCount = circuitArray.Length + circuitArray.Sum(circuit => circuit.Sensors.Count);
                var doneCount = 0;

                foreach (var circuit in circuitArray)
                {
                    var circuitID = $"{circuit.ID + 1}";

                    circuit.Name = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Name", "circuitID", circuitID);
                    circuit.Info = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Info", "circuitID", circuitID);
                    circuit.MachineName = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Machine name", "circuitID", circuitID);
                    circuit.MachinePosition = Tx.T("SDI.Diagnostic.WPF:ViewModels.CircuitViewModel.Default patterns.Machine position", "circuitID", circuitID);

                    await circuit.CommitAsync();
                    progress?.Report((double)++doneCount / stepCount);

                    foreach (var sensor in circuit.Sensors.ToArray())
                    {
                        var sensorID = $"{sensor.ID + 1:00}";

                        sensor.Name = sensor.Data.GetDevice() == Device.EmergencyStopPattern
                            ? Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Emergency stop patterns.Name", "circuitID", circuitID, "sensorID", sensorID)
                            : Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Default patterns.Name", "circuitID", circuitID, "sensorID", sensorID);
                        sensor.Position = Tx.T("SDI.Diagnostic.WPF:ViewModels.SensorViewModel.Default patterns.Position", "circuitID", circuitID, "sensorID", sensorID);

                        await sensor.CommitAsync();
                        progress?.Report((double)++doneCount / stepCount);
                    }
                }

                progress?.Report(1);
            }
            catch
            {
                progress?.Report(-1.0);
                throw;
            }
        }
    }
}
