using System;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    /// <summary>
    /// Represents a request to write the sensor machine time to a SR2 process controller.
    /// </summary>
    public class TimestampWriteRequest : IWriteRequest
    {
        public override string ToString()
        {
            return string.Format("{0} = {1}", nameof(Timestamp), Timestamp);
        }

        /// <summary>
        /// Generates a packet containing the state and data for this request.
        /// </summary>
        /// <returns>A <see cref="WriteRequestPacket"/> containing the data for this request.</returns>
        public WriteRequestPacket GetPacket()
        {
            return new WriteRequestPacket()
            {
                Command = RequestCommand.WriteTimestamp,
                Data = ((TimeStamp)Timestamp).Bytes
            };
        }

        public DateTime Timestamp
        {
            get;
            set;
        }
    }
}
