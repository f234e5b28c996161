/*
 * Overrides the command and data hooks of CircuitWriteRequest to write a circuit position text.
 * The command is WriteMachinePosition.
 */
using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Providers;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class MachinePositionWriteRequest : CircuitWriteRequest
    {
        public override string ToString()
        {
            // Appends ": Position = ..." to the base text.
            return base.ToString() + ": " + nameof(Position) + " = " + Position;
        }

        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteMachinePosition;
        }

        protected override IEnumerable<byte> GetData()
        {
            // Position is encoded with the code page named by Parameters.CodePageName, the same as
            // the name requests.
            return Encoding.GetEncoding(Parameters.CodePageName).GetBytes(Position);
        }

        public string Position
        {
            get;
            set;
        }
    }
}
