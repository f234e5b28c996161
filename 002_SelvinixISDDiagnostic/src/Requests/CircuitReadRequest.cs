using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Basisklasse zum Lesen eines Kreisparameters.
    /// </summary>
    /// <seealso cref="CircuitInfoReadRequest"/>
    /// <seealso cref="CircuitNameReadRequest"/>
    public abstract class CircuitReadRequest : IReadRequest
    {
        /// <summary>
        /// Holt den Lese-<see cref="RequestCommand"/> für den Read-Request.
        /// </summary>
        protected abstract RequestCommand GetCommand();

        /// <inheritdoc />
        public override string ToString()
        {
            // Derived write requests append their own fields to this text.
            return $"{nameof(CircuitNumber)} = {CircuitNumber}";
        }

        /// <inheritdoc />
        public ReadRequestPacket GetPacket()
        {
            // The data code carries the circuit number shifted left by five bits. For example,
            // circuit 3 gives 96.
            return new ReadRequestPacket
                       {
                           Command = GetCommand(),
                           DataCode = (ushort)(CircuitNumber << 5)
                       };
        }

        /// <summary>
        /// Die Kreisnummer.
        /// </summary>
        public byte CircuitNumber { get; set; }
    }
}
