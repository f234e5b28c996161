using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Requests;

namespace Selvinix.ISD.Diagnostic.Services
{
    /// <summary>
    /// Ruft Diagnosekreis- und Sensordaten <see cref="Models.Sensor"/> vom ISD-Device ab.
    /// </summary>
    /// <remarks>Zunächst wird die Länge des Kreislichtgitters ermittelt (siehe <see cref="Requests.CircuitLengthsReadRequest"/>),
    /// dann die Sensoren berechnet.</remarks>
    /// <seealso cref="Requests.CircuitLengthsReadRequest"/>
    /// <seealso cref="Circuit"/>
    public class SensorService
    {
        /// <summary>
        /// Initialisiert ein neues Exemplar der <see cref="SensorService"/>-Klasse.
        /// </summary>
        /// <param name="communicationService">Der Dienst, der den Kreis- und Sensoren bereitstellt.</param>
        /// <exception cref="ArgumentNullException"><paramref name="communicationService"/> ist <c>null</c>.</exception>
        public SensorService(ICommunicationService communicationService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
        }

        private ICommunicationService CommunicationService { get; }

        /// <summary>
        /// Holt asynchron eine Liste von aktuell vorhandenen Sensoren <see cref="Models.Sensor"/>.
        /// </summary>
        public async Task<IEnumerable<Sensor>> GetSensorsAsync(Circuit circuit)
        {
            // A null circuit is rejected before anything is sent, so no device request is made for
            // it.
            if (circuit == null) { throw new ArgumentNullException(nameof(circuit)); }

            // Circuit IDs are zero-based; log and error messages show them one-based, so ID 0
            // appears as circuit 1.
            this.Log(LogLevel.Information, $"Rufe Länge von Diagnosekreis {circuit.ID + 1} ab...");

            byte length;

            try
            {
                // The response holds the normal lengths first, then the muted lengths, each block
                // being Bounds.MaximumCircuitCount bytes long.
                byte[] result = await CommunicationService.GetBytesAsync(new CircuitLengthsReadRequest()).ConfigureAwait(false);
                byte[] lengths = result.Take(Bounds.MaximumCircuitCount).ToArray();
                byte[] mutedLengths = result.Skip(Bounds.MaximumCircuitCount).Take(Bounds.MaximumCircuitCount).ToArray();

                // The larger of the two counts is used, so sensors count even when the chain only
                // reports them in the muted block. For example, a normal length of 0 and a muted
                // length of 5 gives 5 sensors.
                length = Math.Max(lengths[circuit.ID], mutedLengths[circuit.ID]);

                this.Log(LogLevel.Debug, $"Diagnosekreis {circuit.ID + 1} hat {length} Sensoren.");
            }
            catch(Exception exception)
            {
                this.Log(exception, LogLevel.Exception);

                // Any failure, including a response too short to index by circuit.ID, is logged
                // and rethrown wrapped, with the original as the inner exception.
                throw new Exception(string.Format(Selvinix.ISD.Core.Resources.LibResources.CircuitLengthRetrievalExceptionMessageString, circuit.ID + 1), exception);
            }

            // Sensor IDs run from 0 to length - 1. A length of 0 yields an empty sequence.
            return Enumerable.Range(0, length).Select(id => new Sensor((byte)id, circuit, CommunicationService));
        }
    }
}
