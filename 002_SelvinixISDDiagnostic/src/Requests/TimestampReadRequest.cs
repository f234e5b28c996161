using System.Linq;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request to read the sensor machine time from a SR2 process controller.
    /// </summary>
    public class TimestampReadRequest : IReadRequest
    {
        /// <summary>
        /// Generates a packet containing the state and data for this request.
        /// </summary>
        /// <returns>A <see cref="ReadRequestPacket"/> containing the data for this request.</returns>
        public ReadRequestPacket GetPacket()
        {
            // Only the command is set; reading the time needs no address or data, so the other
            // packet fields keep their defaults.
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadTimestamp
            };
        }
    }
}
