using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Selvinix.ISD.Core.Resources;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;

namespace Selvinix.ISD.Diagnostic.Services
{
    /// <summary>
    /// Provides functionality for <see cref="Circuit">circuits</see> and their <see cref="Sensors.ISensor">sensors</see>.
    /// </summary>
    public class CircuitService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CircuitService"/> class.
        /// </summary>
        /// <param name="communicationService">A <see cref="CommunicationService"/> for accessing the <see cref="ISensorMaster"/>.</param>
        public CircuitService(ICommunicationService communicationService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
        }

        /// <summary>
        /// Gets the <see cref="Circuit">circuits</see> of the <see cref="ISensorMaster"/>.
        /// </summary>
        /// <param name="progress">A <see cref="IProgress{T}"/> for reporting about the progress of interrogation.</param>
        /// <returns>A list of <see cref="Circuit">circuits</see>.</returns>
        public async Task<GetCircuitResult> GetCircuitsAsync(IProgress<double> progress)
        {
            progress?.Report(0.0);

            var circuitLengthsResult = await GetCircuitLengthsAsync().ConfigureAwait(false);

            // The reply should hold at most two blocks of MaximumCircuitCount counts, a main block
            // followed by a redundant copy; anything longer is rejected.
            if (circuitLengthsResult.Length / 2.0 > Bounds.MaximumCircuitCount)
            {
                progress?.Report(-1.0);
                throw new Exception(LibResources.NumberOfCircuitsCouldntBeDeterminedExceptionMessageString);
            }

            byte[] circuitLengths = circuitLengthsResult.Take((int)Bounds.MaximumCircuitCount).ToArray();
            // A reply shorter than twice the maximum gives a shorter redundant block, which the
            // length check below turns into an error.
            byte[] circuitLengthsRedundant = circuitLengthsResult.Skip((int)Bounds.MaximumCircuitCount).Take((int)Bounds.MaximumCircuitCount).ToArray();

            if (circuitLengths.Length != circuitLengthsRedundant.Length)
            {
                progress?.Report(-1.0);
                throw new InvalidDataException(LibResources.CircuitService_NumberNotDeterminedCorrectlyExceptionMessageString);
            }

            var exceptions = new List<Exception>();

            // Mismatches are collected rather than thrown so every differing circuit is reported,
            // and circuits are still built.
            for (int i = 0; i < circuitLengths.Length; i++)
            {
                if (circuitLengthsRedundant[i] != circuitLengths[i])
                {
                    exceptions.Add(new SensorCountMismatchException(i, circuitLengths[i], circuitLengthsRedundant[i]));
                }
            }

            AggregateException sensorCountMismatchException = null;

            if (exceptions.Any())
                sensorCountMismatchException = new AggregateException(LibResources.CircuitService_NumberNotEqualSummaryExceptionMessageString, exceptions.ToArray());

            // A count above the per-circuit maximum in either block is treated as a failed read.
            if (circuitLengthsRedundant.Any(count => count > Bounds.MaximumSensorCountPerCircuit) ||
                circuitLengths.Any(count => count > Bounds.MaximumSensorCountPerCircuit))
            {
                progress?.Report(-1.0);
                throw new Exception(LibResources.NumberOfSensorsCouldntBeDeterminedExceptionMessageString);
            }

            // The first share of progress stands for reading the lengths; the rest is split among
            // the circuits found.
            double currentProgress = 1.0 / (Bounds.MaximumCircuitCount + 1);

            progress?.Report(currentProgress);

            this.Log(LogLevel.Verbose, "Ermittele Diagnosekreise");

            var circuits = new List<Circuit>();

            // Circuits are counted and built from the redundant block, so a circuit with a
            // mismatch follows the redundant value.
            int numberOfCircuits = circuitLengthsRedundant.Count(c => c > 0);

            // Each circuit takes two steps, refresh and sensor refresh. With zero circuits this
            // divides by zero, giving infinity, but the loop then builds nothing and only 1.0 is
            // reported.
            double progressPerRefreshStep = (1.0 - currentProgress) / numberOfCircuits / 2;

            for (byte i = 0; i < circuitLengthsRedundant.Length; i++)
            {
                if (circuitLengthsRedundant[i] > 0)
                {
                    // Inner reports are scaled into the step from the base it started at, so late
                    // reports from Progress stay in their own step.
                    Func<double, Progress<double>> innerProgress = stepBase => new Progress<double>(value => progress?.Report(stepBase + progressPerRefreshStep * value));

                    var circuit = new Circuit(i, CommunicationService, false);

                    await circuit.RefreshAsync(innerProgress(currentProgress)).ConfigureAwait(false);

                    currentProgress += progressPerRefreshStep;

                    await circuit.RefreshSensorsAsync(innerProgress(currentProgress)).ConfigureAwait(false);

                    currentProgress += progressPerRefreshStep;

                    circuits.Add(circuit);
                }

                // Reported for every index, including empty circuits, so progress advances
                // steadily.
                progress?.Report(currentProgress);
            }

            progress?.Report(1.0);
            this.Log(LogLevel.Debug, $"Gebe {circuits.Count} Diagnosekreise zurück");

            return new GetCircuitResult(circuits.AsEnumerable(), sensorCountMismatchException);
        }

        /// <summary>
        /// Asynchronously get the lengths of the <see cref="Circuit">circuits</see> in the <see cref="ISensorMaster"/>.
        /// </summary>
        /// <returns>The lengths of the <see cref="Circuit"/>s</returns>
        public Task<byte[]> GetCircuitLengthsAsync()
        {
            // The reply is returned raw; GetCircuitsAsync does the splitting and checking.
            return CommunicationService.GetBytesAsync(new CircuitLengthsReadRequest());
        }

        private ICommunicationService CommunicationService { get; }
    }
}
