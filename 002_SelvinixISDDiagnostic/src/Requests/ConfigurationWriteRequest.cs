using System.Linq;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request to write the sensor machine configuration to a SR2 process controller.
    /// </summary>
    public class ConfigurationWriteRequest : IWriteRequest
    {
        /// <summary>
        /// Once set, this always holds exactly Bounds.MaximumCircuitCount bytes; it stays null
        /// until the setter is first called.
        /// </summary>
        private byte[] _circuitLengths;

        /// <summary>
        /// Generates a packet containing the state and data for this request.
        /// </summary>
        /// <returns>A <see cref="WriteRequestPacket"/> containing the data for this request.</returns>
        public WriteRequestPacket GetPacket()
        {
            return new WriteRequestPacket()
            {
                Command = RequestCommand.WriteConfiguration,
                Data = CircuitLengths                
            };
        }

        public byte[] CircuitLengths
        {
            get
            {
                return _circuitLengths;
            }
            set
            {
                //resize the array to the maximum circuit count to prevent seg fault in micro
                byte[] newValue = value.Take(Bounds.MaximumCircuitCount).ToArray();

                // Short input is padded with zero bytes, e.g. a maximum of 4 and input {3, 5}
                // gives {3, 5, 0, 0}.
                while (newValue.Length < Bounds.MaximumCircuitCount)
                {
                    newValue = newValue.Concat(new byte[1]).ToArray();
                }

                _circuitLengths = newValue;
            }
        }
    }
}
