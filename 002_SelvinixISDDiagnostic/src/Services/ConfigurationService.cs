/*
 * Reads the device configuration and writes circuit lengths through an ICommunicationService.
 * GetConfigurationAsync sends a configuration read request and parses the leading bytes of the
 * reply into a Configuration. WriteCircuitLengthsAsync first checks the lengths against the Bounds
 * limits, then calls GetConfigurationAsync so that the device type decides how many lengths are
 * allowed. Only after both checks pass does it send a ConfigurationWriteRequest, so every write
 * costs one read beforehand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Models;
using Selvinix.ISD.Diagnostic.Requests;

namespace Selvinix.ISD.Diagnostic.Services
{
    /// <summary>
    /// Provides functionality for the <see cref="Configuration"/>.
    /// </summary>
    public class ConfigurationService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationService"/> class.
        /// </summary>
        /// <param name="communicationService">A <see cref="CommunicationService"/> for accessing the <see cref="ISensorMaster"/>.</param>
        public ConfigurationService(ICommunicationService communicationService)
        {
            CommunicationService = communicationService ?? throw new ArgumentNullException(nameof(communicationService));
        }

        /// <summary>
        /// Gets the <see cref="Configuration"/>.
        /// </summary>
        /// <returns>The configuration.</returns>
        public async Task<Configuration> GetConfigurationAsync()
        {
            byte[] deviceConfig = await CommunicationService.GetBytesAsync(new ConfigurationReadRequest()).ConfigureAwait(false);

            // Only the first 48 bytes reach Configuration.FromBytes, so a longer reply is cut off,
            // while a shorter one is passed on as it is.
            Configuration configuration = Configuration.FromBytes(deviceConfig.Take(48).ToArray());

            return configuration;
        }

        /// <summary>
        /// Gets or sets the <see cref="ICommunicationService"/>.
        /// </summary>
        protected ICommunicationService CommunicationService { get; }

        /// <summary>
        /// Asynchronously writes lengths of the <see cref="Circuit">circuits</see> to the <see cref="ISensorMaster"/>.
        /// </summary>
        /// <param name="circuitLengths">The lengths of the <see cref="Circuit"/>s.</param>
        public async Task WriteCircuitLengthsAsync(System.Collections.Generic.IEnumerable<byte> circuitLengths)
        {
            if (circuitLengths == null)
                throw new ArgumentNullException(nameof(circuitLengths));

            // An empty sequence is rejected here, before any device access.
            if (!circuitLengths.Any())
                throw new ArgumentOutOfRangeException(nameof(circuitLengths));

            // Skipping Bounds.MaximumCircuitCount items and finding any left means there are more
            // lengths than circuits are allowed.
            if (circuitLengths.Skip((int)Bounds.MaximumCircuitCount).Any())
                throw new ArgumentOutOfRangeException(nameof(circuitLengths));

            // Each single length must not exceed Bounds.MaximumSensorCountPerCircuit; this check
            // throws without naming a parameter.
            if (!circuitLengths.All(length => length <= Bounds.MaximumSensorCountPerCircuit))
                throw new ArgumentException();

            // The configuration is read here because the device type decides the exact count of
            // lengths checked below.
            var configuration = await GetConfigurationAsync().ConfigureAwait(false);

            switch (configuration.Device)
            {
                // Each of these device types takes exactly one circuit length, so two lengths are
                // rejected.
                case DiagnosticDevice.UsbNfcIOLink:
                case DiagnosticDevice.UsbNfcIOLink8PNP:
                case DiagnosticDevice.UsbNfcIOLink16PNP:
                case DiagnosticDevice.FieldDevice:
                case DiagnosticDevice.ScrDiWithIoLink:
                case DiagnosticDevice.ScrDiWithIoLink8PNP:
                case DiagnosticDevice.ScrDiWithIoLinkUsbNfc:
                case DiagnosticDevice.ScrDiWithIoLinkUsbNfc8PNP:
                    if (circuitLengths.Count() != 1)
                        throw new ArgumentOutOfRangeException(nameof(circuitLengths));
                    break;
                // This device type needs exactly six lengths, one for each circuit.
                case DiagnosticDevice.UsbNfcIOLink6Circuits:
                    if (circuitLengths.Count() != 6)
                        throw new ArgumentOutOfRangeException(nameof(circuitLengths));
                    break;
                // Both of the remaining cases throw before any request is sent, so nothing is
                // written to an unconfigured or unknown device.
                case DiagnosticDevice.Undefined:
                    throw new InvalidOperationException("The device is not configured.");

                default:
                    throw new InvalidOperationException("Unknown configuration.");
            }

            var request = new ConfigurationWriteRequest
            {
                CircuitLengths = circuitLengths.ToArray()
            };

            await CommunicationService.SendRequestAsync(request).ConfigureAwait(false);
        }
    }
}
