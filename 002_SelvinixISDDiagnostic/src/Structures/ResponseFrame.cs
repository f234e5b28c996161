using System.Linq;

using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// The reply frame of the controller:
    /// [0xFF][Length hi lo][RequestNumber][State][Content...][CRC hi lo][0x0D 0x0A].
    /// Length counts every byte but the end sequence (7 + content length); the CRC-16/MODBUS
    /// covers every byte before it and is sent high byte first. A frame without content is an
    /// <see cref="AckPacket"/>, one with content a <see cref="ResponsePacket"/>.
    /// </summary>
    public static class ResponseFrame
    {
        /// <summary>
        /// First byte of every reply.
        /// </summary>
        public const byte Header = 0xff;

        /// <summary>
        /// Length field of a reply without content.
        /// </summary>
        public const int MinimumLength = 7;

        /// <summary>
        /// Largest length field accepted; a larger one is taken for line noise.
        /// </summary>
        public const int MaximumLength = 1024;

        /// <summary>
        /// Reads a whole frame, end sequence included. Nothing is checked here; the packet's
        /// IsValid does that.
        /// </summary>
        /// <returns>An <see cref="AckPacket"/> for a frame of 9 bytes, otherwise a <see cref="ResponsePacket"/>.</returns>
        public static IResponsePacket Parse(byte[] frame)
        {
            var header = frame[0];
            var length = (ushort)((frame[1] << 8) | frame[2]);
            var requestNumber = frame[3];
            var state = (RequestSuccess)frame[4];
            var content = frame.Skip(5).Take(frame.Length - 9).ToArray();
            var checksum = (ushort)((frame[frame.Length - 4] << 8) | frame[frame.Length - 3]);
            var endSequence = frame.Skip(frame.Length - 2).ToArray();

            if (content.Length == 0)
            {
                return new AckPacket(header, length, requestNumber, state, checksum, endSequence);
            }

            return new ResponsePacket(header, length, requestNumber, state, content, checksum, endSequence);
        }

        internal static ushort ComputeChecksum(byte header, ushort length, byte requestNumber, RequestSuccess state, byte[] content)
        {
            return CRC16.ComputeChecksum(new byte[] { header, (byte)(length >> 8), (byte)length, requestNumber, (byte)state }.Concat(content));
        }

        internal static bool IsValid(byte header, ushort length, byte requestNumber, RequestSuccess state, byte[] content, ushort checksum, byte[] endSequence)
        {
            return header == Header
                && content != null
                && length == MinimumLength + content.Length
                && checksum == ComputeChecksum(header, length, requestNumber, state, content)
                && endSequence != null
                && endSequence.SequenceEqual(new byte[] { 0x0d, 0x0a });
        }
    }
}
