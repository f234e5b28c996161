/*
 * Error bits in a ushort whose positions differ from DiagnosticFlags for the same names. For
 * example, WrongTrigger is 0x4000 here but 0x0010 there, so values cannot be cast between the two.
 * Bits 0x0001 to 0x0010 are unnamed.
 */
using System;

namespace Selvinix.ISD.Diagnostic.Enumerations
{
    [Flags]
    public enum ErrorFlags : ushort
    {
        NoErrors = 0,
        TriggerNearEdgeOfDetectionRange = 0x8000,
        WrongTrigger = 0x4000,
        TriggerNotTeached = 0x2000,
        RestartAfterReset = 0x1000,
        OperatingVoltage24V = 0x0800,
        /// <summary>
        /// Declared out of bit order: 0x0040 sits below OutputState1 (0x0400).
        /// </summary>
        OperatingVoltageTooLow = 0x0040,
        OutputState1 = 0x0400,
        OutputState2 = 0x0200,
        CrossOverDetected = 0x0100,
        SafetyInputsError = 0x0080,
        ActuatorDetected = 0x0020,
    }
}
