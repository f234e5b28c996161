/*
 * Builds a read packet for the error-data position, setting only the command, so the request
 * carries no parameters.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class ErrorDataPositionReadRequest : IReadRequest
    {
        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadErrorDataPosition
            };
        }
    }
}
