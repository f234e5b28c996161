using System;

namespace Selvinix.ISD.Diagnostic.Structures
{
    /// <summary>
    /// A reply failed its <see cref="IResponsePacket.IsValid"/> check.
    /// </summary>
    public class InvalidPacketException : Exception
    {
        public InvalidPacketException(IResponsePacket packet)
            : base($"Das Antwortpaket mit der Nummer {packet?.RequestNumber} ist ungültig.")
        {
            Packet = packet;
        }

        /// <summary>
        /// The invalid reply.
        /// </summary>
        public IResponsePacket Packet { get; }
    }
}
