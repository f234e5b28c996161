using System.Collections.Generic;
using System.Linq;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// The base class for requests to write data (e.g. Name or Location) to a sensor.
    /// </summary>
    public abstract class SensorWriteRequest : IWriteRequest
    {
        /// <summary>
        /// Gets the packet command value.
        /// </summary>
        /// <returns></returns>
        protected abstract RequestCommand GetCommand();

        /// <summary>
        /// Gets the packet data.
        /// </summary>
        /// <returns>The packet data.</returns>
        protected abstract IEnumerable<byte> GetData();

        public override string ToString()
        {
            return string.Format("{0} = {1}; {2} = {3}", nameof(CircuitNumber), CircuitNumber, nameof(SensorNumber), SensorNumber);
        }

        public WriteRequestPacket GetPacket()
        {
            // The command is fetched before the data, so subclasses are called in this order on
            // every GetPacket.
            var command = GetCommand();
            var data = GetData();

            return new WriteRequestPacket()
            {
                Command = command,
                Address = (ushort)(((CircuitNumber) << 5) | (((SensorNumber) & 0x1F))),
                Data = data.ToArray(),
            };
        }

        public byte SensorNumber
        {
            get;
            set;
        }

        public byte CircuitNumber
        {
            get;
            set;
        }
    }
}
