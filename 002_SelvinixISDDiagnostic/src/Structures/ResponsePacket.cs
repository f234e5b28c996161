using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// A reply with content, e.g. the answer to a read request. See <see cref="ResponseFrame"/>
    /// for the layout.
    /// </summary>
    public class ResponsePacket : IResponsePacket
    {
        internal ResponsePacket(byte header, ushort length, byte requestNumber, RequestSuccess state, byte[] content, ushort checksum, byte[] endSequence)
        {
            Header = header;
            Length = length;
            RequestNumber = requestNumber;
            State = state;
            Content = content;
            Checksum = checksum;
            EndSequence = endSequence;
        }

        /// <summary>
        /// 0xFF - Start of message header
        /// </summary>
        public byte Header { get; }

        /// <summary>
        /// Length field: every byte but the end sequence (7 + content length).
        /// </summary>
        public ushort Length { get; }

        public byte RequestNumber { get; }

        /// <summary>
        /// The state byte sent before the content.
        /// </summary>
        public RequestSuccess State { get; }

        /// <summary>
        /// The payload only, without header, length, request number, state, checksum and end sequence.
        /// </summary>
        public byte[] Content { get; }

        public ushort Checksum { get; set; }

        public byte[] EndSequence { get; set; }

        /// <summary>
        /// Checks header, length, checksum and end sequence.
        /// </summary>
        public bool IsValid()
        {
            return ResponseFrame.IsValid(Header, Length, RequestNumber, State, Content, Checksum, EndSequence);
        }
    }
}
