using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Liest die Länge der aktuell vorhandenen Kreise <see cref="Models.Circuit"/>.
    /// </summary>
    /// <seealso cref="Services.SensorService"/>
    public class CircuitLengthsReadRequest : IReadRequest
    {
        /// <inheritdoc />
        public ReadRequestPacket GetPacket()
        {
            // One request returns the lengths of all circuits. SensorService picks a single
            // circuit out of the result.
            return new ReadRequestPacket
                       {
                           Command = RequestCommand.ReadCircuitLengths
                       };
        }
    }
}
