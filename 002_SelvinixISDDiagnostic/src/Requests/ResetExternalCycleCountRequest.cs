/*
 * Builds a write packet with the external feedback-circuit count reset command and an empty data
 * array. No address is set.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class ResetExternalCycleCountRequest : IWriteRequest
    {
        public WriteRequestPacket GetPacket()
        {
            return new WriteRequestPacket()
            {
                Command = RequestCommand.ResetExternalFeedbackCircuitCount,
                Data = new byte[0]
            };
        }
    }
}
