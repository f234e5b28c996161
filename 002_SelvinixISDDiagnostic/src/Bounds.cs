namespace Selvinix.ISD.Diagnostic
{
    /// <summary>
    /// Limits of the diagnostic controller: circuit and sensor counts, log sizes and text lengths.
    /// </summary>
    public static class Bounds
    {
        /// <summary>
        /// Number of circuits of the controller; the lengths reply holds two blocks of this size.
        /// </summary>
        public const int MaximumCircuitCount = 6;

        /// <summary>
        /// Sensors per circuit; the sensor number has 5 bits in every address, so IDs run from 0 to 31.
        /// </summary>
        public const int MaximumSensorCountPerCircuit = 32;

        /// <summary>
        /// Size of the error log ring buffer; positions run from 0 to MaximumErrorDataCount - 1.
        /// </summary>
        public const int MaximumErrorDataCount = 500;

        /// <summary>
        /// Size of the teach-in log ring buffer; the position is sent as one byte, so it must stay
        /// at most 256.
        /// </summary>
        public const int MaximumTeachDataCount = 100;

        public const int MaximumCircuitNameLength = 32;

        /// <summary>
        /// The circuit info is a 64 character text.
        /// </summary>
        public const int MaximumCircuitInfoLength = 64;

        public const int MaximumMachineNameLength = 32;

        public const int MaximumMachinePositionLength = 32;

        public const int MaximumSensorNameLength = 32;

        public const int MaximumSensorPositionLength = 32;
    }
}
