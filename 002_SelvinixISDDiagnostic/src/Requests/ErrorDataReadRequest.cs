/*
 * Builds a read packet for error data at a given position, passing Position unchanged as the
 * packet's data code.
 */
using System;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class ErrorDataReadRequest : IReadRequest
    {
        /// <summary>
        /// Formats as "Position = 5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} = {1}", nameof(Position), Position);
        }

        public ReadRequestPacket GetPacket()
        {
            return new ReadRequestPacket()
            {
                Command = RequestCommand.ReadErrorData,
                DataCode = Position
            };
        }

        public UInt16 Position
        {
            get;
            set;
        }
    }
}
