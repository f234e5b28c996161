/*
 * Builds a read packet asking for the door-open count of one sensor, packing the circuit and
 * sensor numbers into the data code.
 */
using System;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class DoorOpenCountReadRequest : IReadRequest
    {
        public override string ToString()
        {
            return string.Format("{0} = {1}; {2} = {3}", nameof(CircuitNumber), CircuitNumber, nameof(SensorNumber), SensorNumber);
        }

        public ReadRequestPacket GetPacket()
        {
            // The circuit goes above bit 5 and the sensor fills the low 5 bits: circuit 2, sensor
            // 3 gives (2 << 5) | 3 = 67. Sensor 35 is masked to 3.
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadDoorOpenCount,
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
