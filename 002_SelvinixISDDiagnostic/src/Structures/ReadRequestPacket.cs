using System;
using System.Linq;

using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Represents a read request packet: the frame of <see cref="WriteRequestPacket"/> with the
    /// data code in the address slot and no data.
    /// </summary>
    public struct ReadRequestPacket : IRequestPacket
    {
        /// <summary>
        /// Gets the bytes of this <see cref="ReadRequestPacket"/>
        /// </summary>
        /// <returns>Header, length, request number, command, data code, checksum and end sequence, big-endian.</returns>
        public byte[] GetBytes()
        {
            return new byte[] { Header }
                .Concat(ToBigEndian(Length))
                .Concat(new byte[] { RequestNumber, (byte)Command })
                .Concat(ToBigEndian(DataCode))
                .Concat(ToBigEndian(Checksum))
                .Concat(EndSequence)
                .ToArray();
        }

        /// <summary>
        /// Header of this packet
        /// </summary>
        public byte Header => 0xfa;

        /// <summary>
        /// Length of the packet in bytes without the end sequence.
        /// </summary>
        public ushort Length => 9;

        /// <summary>
        /// Request number
        /// </summary>
        public byte RequestNumber { get; set; }

        /// <summary>
        /// The command of this packet
        /// </summary>
        public RequestCommand Command { get; set; }

        /// <summary>
        /// What to read: the circuit and sensor address or a log position; 0 where the command needs none.
        /// </summary>
        public ushort DataCode { get; set; }

        /// <summary>
        /// Checksum of this packet, over every byte before it.
        /// </summary>
        public ushort Checksum => CRC16.ComputeChecksum(new byte[] { Header }
            .Concat(ToBigEndian(Length))
            .Concat(new byte[] { RequestNumber, (byte)Command })
            .Concat(ToBigEndian(DataCode)));

        /// <summary>
        /// The bytes that mark the end of a packet
        /// </summary>
        public byte[] EndSequence => new byte[] { 0x0d, 0x0a };

        private static byte[] ToBigEndian(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
