using System;
using System.Diagnostics;
using System.Text;

namespace Selvinix.ISD.Diagnostic.WPF.Helpers
{
    /// <summary>
    /// A <see cref="TraceListener"/> that raises <see cref="Written"/> once per completed line of trace
    /// output. Text given to <see cref="Write(string)"/> is collected until the next
    /// <see cref="WriteLine(string)"/>.
    /// </summary>
    public class EventFiringTraceListener : TraceListener
    {
        private readonly StringBuilder _line = new StringBuilder();
        private readonly object _lockObject = new object();

        /// <summary>
        /// Raised with each completed line (without the line break).
        /// </summary>
        public event EventHandler<string> Written;

        public override void Write(string message)
        {
            lock (_lockObject)
            {
                _line.Append(message);
            }
        }

        public override void WriteLine(string message)
        {
            string line;
            lock (_lockObject)
            {
                line = _line.Append(message).ToString();
                _line.Clear();
            }

            Written?.Invoke(this, line);
        }
    }
}
