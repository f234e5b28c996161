/*
 * Sensor-level write request for a new position text. SensorWriteRequest.GetPacket calls
 * GetCommand and then GetData, and packs circuit and sensor into the address. Position is
 * therefore encoded with the Parameters.CodePageName code page when the packet is built.
 */
using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Providers;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class SensorPositionWriteRequest : SensorWriteRequest
    {
        public override string ToString()
        {
            return base.ToString() + "; " + nameof(Position) + " = " + Position;
        }

        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteSensorPosition;
        }

        protected override IEnumerable<byte> GetData()
        {
            // A null Position makes GetBytes throw an ArgumentNullException when the packet is
            // built.
            return Encoding.GetEncoding(Parameters.CodePageName).GetBytes(Position);
        }

        public string Position
        {
            get;
            set;
        }
    }
}
