/*
 * Builds a write packet with empty data that resets the door-open count of one sensor, addressed
 * by circuit and sensor number.
 */
using System;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class DoorOpenCountResetRequest: IWriteRequest
    {
        public WriteRequestPacket GetPacket()
        {
            // Here the circuit is shifted by 8 and the sensor is not masked: circuit 2, sensor 3
            // gives address 515.
            return new WriteRequestPacket()
            {
                Command = RequestCommand.ResetDoorOpenCount,
                Address = (UInt16)((CircuitNumber << 8) | (SensorNumber)),
                Data = new byte[0]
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
