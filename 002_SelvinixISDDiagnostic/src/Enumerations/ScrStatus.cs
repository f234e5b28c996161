/*
 * Status bits of a safety relay in a ushort. Input, output and acknowledgement bits sit in the low
 * byte, while feedback circuits, reset mode and supply voltage use the high byte. Bits 0x0001 to
 * 0x0004 are unnamed.
 */
using System;

namespace Selvinix.ISD.Diagnostic.Enumerations
{
    [Flags]
    public enum ScrStatus : ushort
    {
        InputState1 = 0x0080,
        InputState2 = 0x0040,
        OutputState = 0x0020,
        SafeStateWithoutReturn = 0x0010,
        InputErrorAcknowledgementNecessary = 0x0008,

        FeedbackCircuit1State = 0x8000,
        FeedbackCircuit2State = 0x4000,
        ExternalFeedbackCircuitState = 0x2000,

        AwaitingReset = 0x1000,
        AutomaticReset = 0x0800,

        HasExternalCircuit = 0x0400,

        UbOk = 0x0200,
        UbWarning = 0x0100
    }
}
