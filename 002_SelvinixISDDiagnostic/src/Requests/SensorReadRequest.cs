using System;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// The base class for a request for either the static (i.e. Name) or dynamic data (switch states) from
    /// a sensor connected to a SR2 process controller.
    /// </summary>
    public abstract class SensorReadRequest : IReadRequest
    {
        public override string ToString()
        {
            return string.Format("{0} = {1}; {2} = {3}", nameof(CircuitNumber), CircuitNumber, nameof(SensorNumber), SensorNumber);
        }

        /// <summary>
        /// Gets the <see cref="RequestCommand"/> for this packet.
        /// </summary>
        /// <returns>The packet command enumeration.</returns>
        protected abstract RequestCommand GetCommand();

        /// <summary>
        /// Generates a packet containing the state and data for this request.
        /// </summary>
        /// <returns>A <see cref="ReadRequestPacket"/> containing the data for this request.</returns>
        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = GetCommand(),
                DataCode = (UInt16)((CircuitNumber << 5) | ((SensorNumber & 0x1F)))
            };
        }

        public byte CircuitNumber
        {
            get;
            set;
        }

        public Int16 SensorNumber
        {
            get;
            set;
        }
    }
}
