/*
 * Builds a read packet for teach data at a given position. The byte Position widens into the
 * packet's data code, so only positions 0 to 255 can be requested.
 */
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class TeachDataReadRequest : IReadRequest
    {
        public override string ToString()
        {
            // Formats as "Position = 7".
            return string.Format("{0} = {1}", nameof(Position), Position);
        }

        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadTeachData,
                DataCode = Position
            };
        }

        public byte Position
        {
            get;
            set;
        }
    }
}
