using Selvinix.ISD.Diagnostic.Enumerations;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request for the dynamic data from a sensor connected to a SR2 process controller.
    /// </summary>
    public class SensorDataReadRequest : SensorReadRequest
    {
        /// <summary>
        /// Gets the command for this packet.
        /// </summary>
        /// <returns>The <see cref="RequestCommand.ReadSensorData"/>.</returns>
        protected override RequestCommand GetCommand()
        {
            // Shares sensor addressing with the other SensorReadRequest subclasses; only the
            // command selects dynamic data.
            return RequestCommand.ReadSensorData;
        }
    }
}
