namespace System
{
    /// <summary>
    /// Die Log-Stufe einer Nachricht. Jede Stufe ist ein eigenes Bit von <see cref="OutputLogLevel"/>.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0x01,
        Verbose = 0x02,
        Debug = 0x04,
        Info = 0x08,
        Information = Info,
        Error = 0x10,
        Exception = 0x20
    }

    /// <summary>
    /// Die Log-Stufen, die ausgegeben werden.
    /// </summary>
    [Flags]
    public enum OutputLogLevel
    {
        None = 0,
        Trace = LogLevel.Trace,
        Verbose = LogLevel.Verbose,
        Debug = LogLevel.Debug,
        Info = LogLevel.Info,
        Error = LogLevel.Error,
        Exception = LogLevel.Exception,
        All = Trace | Verbose | Debug | Info | Error | Exception
    }
}
