using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Ruft den flüchtigen Namen eines Kreises ab.
    /// </summary>
    public class CircuitNameReadRequest : CircuitReadRequest
    {
        /// <inheritdoc />
        protected override RequestCommand GetCommand()
        {
            // Only the command differs from the info read.
            return RequestCommand.ReadCircuitName;
        }
    }
}
