/*
 * Reads the safety relay's service data and counters, and resets its feedback cycle count, through
 * the communication service. The stored configuration decides whether the connected device
 * supports counter reads. Each call sends a fresh request, and this class keeps no results between
 * calls.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Requests;
using Selvinix.ISD.Diagnostic.Results;
using Selvinix.ISD.Diagnostic.Structures;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Selvinix.ISD.Diagnostic.Services
{
    public class ScrServiceDataService
    {
        public ScrServiceDataService(ICommunicationService communicationService, ConfigurationService configurationService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
            ConfigurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        }

        protected ICommunicationService CommunicationService { get; }
        protected ConfigurationService ConfigurationService { get; }

        public async Task<ScrServiceData> GetServiceDataAsync()
        {
            var data = await CommunicationService.GetBytesAsync(new ScrServiceDataReadRequest()).ConfigureAwait(false);
            // Parsing is left entirely to ScrServiceData.FromBytes, which receives the raw reply
            // as it came back.
            var result = ScrServiceData.FromBytes(data);

            return result;
        }
        public async Task<ScrCountsResult> GetCountsAsync()
        {
            // The configuration is requested on every call, so a device change applies to the next
            // read.
            var config = await ConfigurationService.GetConfigurationAsync().ConfigureAwait(false);

            // Only these four device variants have the counters. For any other device the method
            // returns null, which DataRefreshService takes to mean the counters are not available.
            if ((config.Device == DiagnosticDevice.ScrDiWithIoLink) ||
                (config.Device == DiagnosticDevice.ScrDiWithIoLink8PNP) ||
                (config.Device == DiagnosticDevice.ScrDiWithIoLinkUsbNfc) ||
                (config.Device == DiagnosticDevice.ScrDiWithIoLinkUsbNfc8PNP))
            {
                var data = await CommunicationService.GetBytesAsync(new SafetyRelaySwitchCycleAndFeedbackCircuitDataReadRequest()).ConfigureAwait(false);
                using var stream = new MemoryStream(data);
                using var reader = new BinaryReader(stream);

                // BinaryReader reads little-endian, so the reply must hold at least eight bytes:
                // the cycle count followed by the external feedback circuit count. A shorter reply
                // throws EndOfStreamException.
                var cycleCounter = reader.ReadUInt32();
                var externalFeedbackCircuitCounter = reader.ReadUInt32();

                // An all-ones value is treated as no count and reported as zero, e.g. 4294967295
                // becomes 0.
                if (cycleCounter == UInt32.MaxValue) cycleCounter = 0;
                if (externalFeedbackCircuitCounter == UInt32.MaxValue) externalFeedbackCircuitCounter = 0;

                var result = new ScrCountsResult(cycleCounter, externalFeedbackCircuitCounter);
                
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns the send task directly without awaiting it, so any failure surfaces to whoever
        /// awaits the result.
        /// </summary>
        public Task ResetExternalFeedbackCicuitSwitchCycleCountAsync() => CommunicationService.SendRequestAsync(new ResetExternalCycleCountRequest());
    }
}
