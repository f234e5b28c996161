/*
 * Builds a read packet requesting Scr service data. It sets only the command and no data code.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class ScrServiceDataReadRequest : IReadRequest
    {
        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadScrServiceData
            };
        }
    }
}
