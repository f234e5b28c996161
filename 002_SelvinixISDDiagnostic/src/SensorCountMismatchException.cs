using System;

namespace Selvinix.ISD.Diagnostic
{
    /// <summary>
    /// The configured sensor count of a circuit differs from the count the sensor chain reports.
    /// </summary>
    public class SensorCountMismatchException : Exception
    {
        /// <param name="circuitId">The zero-based circuit ID.</param>
        /// <param name="expectedSensorCount">The count from the first (configured) block of the lengths reply.</param>
        /// <param name="actualSensorCount">The count from the second block, which the circuits are built from.</param>
        public SensorCountMismatchException(int circuitId, byte expectedSensorCount, byte actualSensorCount)
            : base($"Diagnosekreis {circuitId + 1}: {expectedSensorCount} Sensoren konfiguriert, {actualSensorCount} Sensoren gefunden.")
        {
            CircuitID = circuitId;
            ExpectedSensorCount = expectedSensorCount;
            ActualSensorCount = actualSensorCount;
        }

        /// <summary>
        /// The zero-based circuit ID.
        /// </summary>
        public int CircuitID { get; }

        /// <summary>
        /// The configured sensor count.
        /// </summary>
        public int ExpectedSensorCount { get; }

        /// <summary>
        /// The sensor count the chain reports.
        /// </summary>
        public int ActualSensorCount { get; }
    }
}
