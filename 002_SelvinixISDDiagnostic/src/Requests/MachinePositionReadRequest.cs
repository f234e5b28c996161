using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request for the Location of a circuit on a SR2 process controller.
    /// </summary>
    public class MachinePositionReadRequest : CircuitReadRequest
    {
        /// <summary>
        /// Gets the request command for this request.
        /// </summary>
        /// <returns></returns>
        protected override RequestCommand GetCommand()
        {
            // Same circuit addressing as the other CircuitReadRequest subclasses; only the command
            // differs.
            return RequestCommand.ReadMachinePosition;
        }
    }
}
