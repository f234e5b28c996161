using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request for the name of a circuit on a SR2 process controller.
    /// </summary>
    public class MachineNameReadRequest : CircuitReadRequest
    {
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <returns></returns>
        protected override RequestCommand GetCommand()
        {
            // The circuit addressing comes from CircuitReadRequest; only the command differs
            // between circuit read requests.
            return RequestCommand.ReadMachineName;
        }
    }
}
