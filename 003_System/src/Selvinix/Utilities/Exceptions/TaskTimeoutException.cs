/*
 * Timeout exception that carries the task that overran and the time it was allowed; the message
 * gives that time in milliseconds, so 1.5 s reads as 1500 ms.
 */
using System;
using System.Threading.Tasks;

namespace Selvinix.Utilities.Exceptions
{
    /// <summary>
    /// Eine Aufgabe wurde nicht innerhalb ihres Timeouts fertig.
    /// </summary>
    public class TaskTimeoutException : TimeoutException
    {
        public TaskTimeoutException(Task task, TimeSpan timeout)
            : base($"Die Aufgabe wurde nicht innerhalb von {timeout.TotalMilliseconds} ms abgeschlossen.")
        {
            Task = task;
            Timeout = timeout;
        }

        public Task Task { get; }

        public TimeSpan Timeout { get; }
    }
}
