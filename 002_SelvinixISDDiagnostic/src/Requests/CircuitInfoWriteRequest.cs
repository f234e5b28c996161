using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Schreibt einen 64 Zeichen langen Informationsstring eines Kreises.
    /// </summary>
    public class CircuitInfoWriteRequest : CircuitWriteRequest
    {
        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + $"; {nameof(Info)} = {Info}";
        }

        /// <inheritdoc />
        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteCircuitInfo;
        }

        /// <inheritdoc />
        protected override IEnumerable<byte> GetData()
        {
            // The info is encoded with the device code page. No length check is made here, so the
            // byte count follows Info as given.
            return Encoding.GetEncoding(Parameters.CodePageName).GetBytes(Info);
        }

        /// <summary>
        /// Der 64 Zeichen lange Informationsstring eines Kreises.
        /// </summary>
        public string Info { get; set; }
    }
}
