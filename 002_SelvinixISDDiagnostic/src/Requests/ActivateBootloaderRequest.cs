/*
 * Builds the read-request packet that asks the ISD device to activate its bootloader; only the
 * command is set, and every other packet field keeps its default.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Aktiviert den Bootloader des ISD-Devices.
    /// </summary>
    public class ActivateBootloaderRequest : IReadRequest
    {
        /// <inheritdoc />
        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket
            {
                Command = RequestCommand.ActivateBootloader,
            };
        }
    }
}
