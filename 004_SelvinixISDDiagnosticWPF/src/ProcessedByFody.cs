/*
 * Holds, as constants hidden from the debugger, the Fody and PropertyChanged version strings.
 */
using System.Diagnostics;

internal class ProcessedByFody
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal const string FodyVersion = "2.3.23.0";

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal const string PropertyChanged = "2.2.4.0";
}
