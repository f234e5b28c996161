namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// Describes a response packet
    /// </summary>
    public interface IResponsePacket
    {
        /// <summary>
        /// Checks if the response packet is valid
        /// </summary>
        /// <returns>true, if the packet is valid</returns>
        bool IsValid();

        /// <summary>
        /// 0xFF - Start of message header
        /// </summary>
        byte Header { get; }

        /// <summary>
        /// Total length of packet, including checksum (+3 bytes)
        /// </summary>
        ushort Length { get; }

        /// <summary>
        /// The request number received by the request packet.<br />
        /// 
        /// This value gets set during the communication between the app and the hardware.
        /// </summary>
        byte RequestNumber { get; }

        /// <summary>
        /// The hardware's calculated checksum
        /// </summary>
        ushort Checksum { get; set; }
        /// <summary>
        /// Both checksum and end sequence are settable, so they can be filled in from the received
        /// bytes before IsValid checks them.
        /// </summary>
        byte[] EndSequence { get; set; }
    }
}
