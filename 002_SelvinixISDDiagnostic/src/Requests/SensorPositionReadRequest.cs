using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request for the position of a sensor connected to a SR2 process controller.
    /// </summary>
    public class SensorPositionReadRequest : SensorReadRequest
    {
        /// <summary>
        /// Gets the command for this packet.
        /// </summary>
        /// <returns></returns>
        protected override RequestCommand GetCommand()
        {
            // Addressing is inherited from SensorReadRequest; this command selects the sensor
            // position.
            return RequestCommand.ReadSensorPosition;
        }
    }
}
