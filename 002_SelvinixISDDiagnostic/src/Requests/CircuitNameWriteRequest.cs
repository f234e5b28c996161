using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Schreibt den flüchtigen Namen an einen Kreis.
    /// </summary>
    public class CircuitNameWriteRequest : CircuitWriteRequest
    {
        /// <inheritdoc />
        public override string ToString()
        {
            return base.ToString() + $"; {nameof(Name)} = {Name}";
        }

        /// <inheritdoc />
        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteCircuitName;
        }

        /// <inheritdoc />
        protected override IEnumerable<byte> GetData()
        {
            // The name is encoded with the device code page, with no length check, and a null Name
            // throws.
            return Encoding.GetEncoding(Parameters.CodePageName).GetBytes(Name);
        }

        /// <summary>
        /// Der Name des Kreises.
        /// </summary>
        public string Name { get; set; }
    }
}
