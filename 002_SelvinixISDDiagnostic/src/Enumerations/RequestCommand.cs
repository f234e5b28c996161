/*
 * One-byte command codes sent in request packets. Most write commands are their read code with bit
 * 0x80 set, for example ReadSensorName 0x02 and WriteSensorName 0x82, or ReadTimestamp 0x10 and
 * WriteTimestamp 0x90.
 */
namespace Selvinix.ISD.Diagnostic.Enumerations
{
    public enum RequestCommand : byte
    {
        ReadSensorData = 0x01,

        ReadSensorName = 0x02,
        WriteSensorName = 0x82,

        ReadSensorPosition = 0x03,
        WriteSensorPosition = 0x83,

        ReadMachineName = 0x04,
        WriteMachineName = 0x84,

        ReadMachinePosition = 0x05,
        WriteMachinePosition = 0x85,

        ReadCircuitName = 0x06,
        WriteCircuitName = 0x86,

        ReadCircuitInfo = 0x07,
        WriteCircuitInfo = 0x87,

        ReadCircuitLengths = 0x0E,

        ReadErrorData = 0x0B,
        ReadErrorDataPosition = 0x0C,

        ReadTeachData = 0x09,
        ReadTeachDataPosition = 0x11,

        ReadConfiguration = 0x0F,
        WriteConfiguration = 0x8F,

        ReadTimestamp = 0x10,
        WriteTimestamp = 0x90,

        ReadDoorOpenCount = 0x08,
        /// <summary>
        /// The reset codes 0x93 and 0x92 do not follow the read-plus-0x80 pairing. For example,
        /// ReadDoorOpenCount is 0x08.
        /// </summary>
        ResetDoorOpenCount = 0x93,

        ReadScrServiceData = 0x12,
        ReadSafetyRelaySwitchCycleAndFeedbackCircuitData = 0x13,
        ResetExternalFeedbackCircuitCount = 0x92,

        /// <summary>
        /// Its top bit is clear, so the 0x80 pairing does not mark it as a write.
        /// </summary>
        ActivateBootloader = 0x7E,
    }
}
