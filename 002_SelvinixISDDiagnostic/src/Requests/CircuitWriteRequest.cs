using System.Collections.Generic;
using System.Linq;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Basisklasse zum Schreiben eines Kreisparameters.
    /// </summary>
    /// <seealso cref="CircuitInfoWriteRequest"/>
    /// <seealso cref="CircuitNameWriteRequest"/>
    public abstract class CircuitWriteRequest : IWriteRequest
    {
        /// <summary>
        /// Holt den Schreib-<see cref="RequestCommand"/> für den Write-Request.
        /// </summary>
        protected abstract RequestCommand GetCommand();

        /// <summary>
        /// Holt die zu speichernden Bytes.
        /// </summary>
        protected abstract IEnumerable<byte> GetData();

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{nameof(CircuitNumber)} = {CircuitNumber}";
        }

        /// <inheritdoc/>
        public WriteRequestPacket GetPacket()
        {
            // The command is fetched before the data, and the data is copied into an array so the
            // packet holds a fixed snapshot.
            var command = GetCommand();
            var data = GetData();

            return new WriteRequestPacket
                       {
                           Command = command,
                           Address = (ushort)(CircuitNumber << 5),
                           Data = data.ToArray()
                       };
        }

        /// <summary>
        /// Die Kreisnummer.
        /// </summary>
        public byte CircuitNumber { get; set; }
    }
}
