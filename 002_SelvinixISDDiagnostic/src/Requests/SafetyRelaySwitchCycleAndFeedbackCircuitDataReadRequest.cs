/*
 * Builds a parameterless read packet requesting the safety-relay switch-cycle and feedback-circuit
 * data. Only the command field is set.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class SafetyRelaySwitchCycleAndFeedbackCircuitDataReadRequest : IReadRequest
    {
        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadSafetyRelaySwitchCycleAndFeedbackCircuitData
            };
        }
    }
}
