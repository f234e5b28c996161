/*
 * Sensor-level write request for a new name. It gives SensorWriteRequest.GetPacket the
 * WriteSensorName command and Name encoded with the code page named by Parameters.CodePageName.
 * GetPacket then adds the circuit and sensor address.
 */
using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Providers;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class SensorNameWriteRequest : SensorWriteRequest
    {
        public override string ToString()
        {
            return base.ToString() + "; " + nameof(Name) + " = " + Name;
        }

        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteSensorName;
        }

        protected override IEnumerable<byte> GetData()
        {
            return Encoding.GetEncoding(Parameters.CodePageName).GetBytes(Name);
        }

        public string Name
        {
            get;
            set;
        }
    }
}
