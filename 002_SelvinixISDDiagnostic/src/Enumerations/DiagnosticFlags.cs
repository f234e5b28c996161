/*
 * Sixteen single-bit flags fill every bit of a ushort, so any 16-bit diagnostic word maps onto a
 * combination. With no zero member, a word with no bits set has no named value.
 */
using System;

namespace Selvinix.ISD.Diagnostic.Enumerations
{
    [Flags]
    public enum DiagnosticFlags : ushort
    {
        RestartAfterReset = 0x8000,
        OutputState1 = 0x4000,
        OutputState2 = 0x2000,
        OperatingVoltage24V = 0x1000,
        SupplyVoltageOutOfRangeWarning = 0x0800,
        LocalStart = 0x0400,
        InputState1 = 0x0200,
        InputState2 = 0x0100,
        CrossOverDetected = 0x0080,
        TriggerDetected = 0x0040,
        TriggerNearEdgeOfDetectionRange = 0x0020,
        WrongTrigger = 0x0010,
        OssdDiagnosisError = 0x0008,
        TriggerTeached = 0x0004,
        SensorGone = 0x0002,
        SafetyInputsError = 0x0001
    }
}
