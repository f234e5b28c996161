/*
 * Overrides the command and data hooks of CircuitWriteRequest to write a circuit name. The command
 * is WriteMachineName, and the data is Name encoded with the code page named by
 * Parameters.CodePageName.
 */
using System.Collections.Generic;
using System.Text;
using Selvinix.ISD.Diagnostic.Enumerations;
using Selvinix.ISD.Diagnostic.Providers;
using Selvinix.ISD.Diagnostic.Structures;

namespace Selvinix.ISD.Diagnostic.Requests
{
    public class MachineNameWriteRequest : CircuitWriteRequest
    {
        public override string ToString()
        {
            // Appends "; Name = ..." to the base text.
            return base.ToString() + "; " + nameof(Name) + " = " + Name;
        }

        protected override RequestCommand GetCommand()
        {
            return RequestCommand.WriteMachineName;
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
