using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// A reply without content: it only tells the <see cref="RequestSuccess"/> of a request.
    /// See <see cref="ResponseFrame"/> for the layout.
    /// </summary>
    public class AckPacket : IResponsePacket
    {
        internal AckPacket(byte header, ushort length, byte requestNumber, RequestSuccess state, ushort checksum, byte[] endSequence)
        {
            Header = header;
            Length = length;
            RequestNumber = requestNumber;
            State = state;
            Checksum = checksum;
            EndSequence = endSequence;
        }

        /// <summary>
        /// 0xFF - Start of message header
        /// </summary>
        public byte Header { get; }

        /// <summary>
        /// Length field: every byte but the end sequence, always 7 in a valid acknowledgement.
        /// </summary>
        public ushort Length { get; }

        public byte RequestNumber { get; }

        /// <summary>
        /// The result of the request.
        /// </summary>
        public RequestSuccess State { get; }

        public ushort Checksum { get; set; }

        public byte[] EndSequence { get; set; }

        /// <summary>
        /// Checks header, length, checksum and end sequence.
        /// </summary>
        public bool IsValid()
        {
            return ResponseFrame.IsValid(Header, Length, RequestNumber, State, new byte[0], Checksum, EndSequence);
        }
    }
}
