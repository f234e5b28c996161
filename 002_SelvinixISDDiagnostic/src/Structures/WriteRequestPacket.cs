using System;
using System.Linq;

using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.Utilities;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Represents a <see cref="RequestCommand.Write"/> packet.
    /// </summary>
    public struct WriteRequestPacket : IRequestPacket
    {
        /// <summary>
        /// Gets the bytes of this <see cref="WriteRequestPacket"/>
        /// </summary>
        /// <returns>All the bytes of this <see cref="WriteRequestPacket"/></returns>
        public byte[] GetBytes()
        {
            // Fields are written big-endian: header, length, request number, command, address,
            // data, checksum, end sequence.
            return (new byte[] { Header }.Concat(BitConverter.IsLittleEndian ? BitConverter.GetBytes(Length).Reverse() : BitConverter.GetBytes(Length))
                .Concat(new byte[] { RequestNumber, (byte)Command })
                .Concat(BitConverter.IsLittleEndian ? BitConverter.GetBytes(Address).Reverse() : BitConverter.GetBytes(Address)).Concat(Data)
                .Concat(BitConverter.IsLittleEndian ? BitConverter.GetBytes(Checksum).Reverse() : BitConverter.GetBytes(Checksum)).Concat(EndSequence)).ToArray();
        }

        /// <summary>
        /// Header of this packet
        /// </summary>
        public byte Header => 0xfa;

        /// <summary>
        /// Length of the packet in bytes
        /// </summary>
        public ushort Length => (ushort)(9 + Data.Length);

        /// <summary>
        /// Request number
        /// </summary>
        public byte RequestNumber { get; set; }

        /// <summary>
        /// The command of this packet
        /// </summary>
        public RequestCommand Command { get; set; }

        /// <summary>
        /// The address to write
        /// </summary>
        public ushort Address { get; set; }

        /// <summary>
        /// The data of this packet
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Checksum of this packet
        /// </summary>
        public ushort Checksum
        {
            // The CRC covers every byte before the checksum in the same big-endian order as
            // GetBytes, so both must change together.
            get
            {
                var addressBytes = BitConverter.GetBytes(Address);
                var lengthBytes = BitConverter.GetBytes(Length);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(addressBytes);
                    Array.Reverse(lengthBytes);
                }
                // Data must be set before Checksum, Length or GetBytes is read; a null array
                // throws here.
                return CRC16.ComputeChecksum(new byte[] { Header }
               .Concat(lengthBytes).Concat(new byte[] { RequestNumber, (byte)Command }).Concat(addressBytes).Concat(Data));
            }
        }

        /// <summary>
        /// The bytes that mark the end of a packet
        /// </summary>
        public byte[] EndSequence => new byte[] { 0x0d, 0x0a };
    }
}
