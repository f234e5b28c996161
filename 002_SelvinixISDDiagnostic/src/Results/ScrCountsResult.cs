namespace Selvinix.ISD.Diagnostic.Results
{
    /// <summary>
    /// Die gelesenen Zählerstände.
    /// </summary>
    public class ScrCountsResult
    {
        /// <summary>
        /// Initialisiert ein neues Exemplar der <see cref="ScrCountsResult"/>-Klasse.
        /// </summary>
        /// <param name="safetyRelaySwitchCycleCount">Anzahl Zählung Schaltvorgänge Sicherheitsrelais.</param>
        /// <param name="externalFeedbackCircuitSwitchCycleCount">Anzahl Zählung Schaltvorgänge Rückführkreis.</param>
        public ScrCountsResult(uint safetyRelaySwitchCycleCount, uint externalFeedbackCircuitSwitchCycleCount)
        {
            // Both counters are unsigned 32-bit values, stored exactly as read.
            SafetyRelaySwitchCycleCount = safetyRelaySwitchCycleCount;
            ExternalFeedbackCircuitSwitchCycleCount = externalFeedbackCircuitSwitchCycleCount;
        }

        /// <summary>
        /// Anzahl Zählung Schaltvorgänge Sicherheitsrelais.
        /// </summary>
        public uint SafetyRelaySwitchCycleCount { get; }

        /// <summary>
        /// Anzahl Zählung Schaltvorgänge Rückführkreis.
        /// </summary>
        public uint ExternalFeedbackCircuitSwitchCycleCount { get; }
    }
}
