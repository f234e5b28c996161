namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Describes a read or write request packet.
    ///
    /// Read request:
    ///     Header            => 1 byte    => byte
    ///     Length            => 2 bytes   => ushort + 3
    ///     RequestNumber     => 1 byte    => byte
    ///     RequestCommand    => 1 byte    => RequestCommand
    ///     Checksum          => 2 bytes   => ushort
    ///     EndSequence       => 2 bytes   => "\r\n"
    /// 
    /// Write request:
    ///     Header            => 1 byte  => byte
    ///     Length            => 2 byte  => ushort
    ///     RequestNumber     => 1 byte  => byte
    ///     RequestCommand    => 1 byte  => RequestCommand
    ///     RequestData       => n bytes => byte[]
    ///     Checksum          => 2 bytes => ushort
    ///     EndSequence       => 2 bytes => "\r\n"
    /// </summary>
    public interface IRequestPacket
    {
        /// <summary>
        /// Returns the byte-array of the packet.
        /// </summary>
        byte[] GetBytes();

        /// <summary>
        /// <see cref="Enumerations.RequestCommand"/> for valid headers.
        /// </summary>
        byte Header { get; }

        /// <summary>
        /// Length is the entire message length including checksum.
        /// </summary>
        ushort Length { get; }

        /// <summary>
        /// The request number should be unique for each request, but not guaranteed.<br />
        /// 
        /// This value gets set during the communication between the app and the hardware.
        /// </summary>
        byte RequestNumber { get; set; }

        /// <summary>
        /// Checksum of the packet, two bytes long and sent before the two-byte end sequence.
        /// </summary>
        ushort Checksum { get; }
        /// <summary>
        /// Always the two bytes carriage return and line feed that close the packet.
        /// </summary>
        byte[] EndSequence { get; }
    }
}
