using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Ruft den 64 Zeichen langen Informationsstring eines Kreises ab.
    /// </summary>
    public class CircuitInfoReadRequest : CircuitReadRequest
    {
        /// <inheritdoc />
        protected override RequestCommand GetCommand()
        {
            // The circuit number is encoded in the packet by the base class.
            return RequestCommand.ReadCircuitInfo;
        }
    }
}
