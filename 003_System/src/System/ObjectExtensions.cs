namespace System
{
    using Diagnostics;
    using Runtime.CompilerServices;

    /// <summary>
    /// Erweitert Objects um zusätzliche Methoden.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Logt die Nachricht.
        /// </summary>
        /// <param name="obj">Das Objekt auf dem aufgerufen wird.</param>
        /// <param name="logLevel">Die Log-Stufe.</param>
        /// <param name="message">Die Nachricht.</param>
        /// <param name="methodName">Der Name der Methode, in der der Logaufruf passiert.</param>
        [DebuggerStepThrough]
        public static void Log(this object obj, LogLevel logLevel, string message, [CallerMemberName]string methodName = null)
        {
            // The LogLevel value is cast to OutputLogLevel, so the two enums must share bit values
            // for HasFlag to match.
            if (LoggerSettings.LogLevel.HasFlag((OutputLogLevel)logLevel))
            {
                // When the level check and the message check both pass, nothing is written, so
                // this overload never produces output.
                if (string.IsNullOrWhiteSpace(message) == false)
                {
                }
            }
        }

        /// <summary>
        /// Logt die Nachricht auf der Stufe <see cref="LogLevel.Debug"/>.
        /// </summary>
        [DebuggerStepThrough]
        public static void Log(this object obj, string message, [CallerMemberName]string methodName = null)
        {
            Log(obj, LogLevel.Debug, message, methodName);
        }

        /// <summary>
        /// Logt den Aufruf ohne Nachricht.
        /// </summary>
        [DebuggerStepThrough]
        public static void Log(this object obj, LogLevel logLevel)
        {
            Log(obj, logLevel, null, null);
        }

        /// <summary>
        /// Logt die Nachricht.
        /// </summary>
        /// <param name="obj">Das Objekt auf dem aufgerufen wird.</param>
        /// <param name="exception">Die Ausnahme.</param>
        /// <param name="logLevel">Die Log-Stufe.</param>
        /// <param name="methodName">Der Name der Methode, in der der Logaufruf passiert.</param>
        [DebuggerStepThrough]
        public static void Log(this object obj, Exception exception, LogLevel logLevel = LogLevel.Error, [CallerMemberName]string methodName = null)
        {
            // The same level gate as above, using the configured LoggerSettings.LogLevel flags.
            if (LoggerSettings.LogLevel.HasFlag((OutputLogLevel)logLevel))
            {
                if (exception != null)
                {
                    // Recurses down the InnerException chain only. AggregateException children are
                    // not visited.
                    if (exception.InnerException != null)
                        Log(obj, exception: exception.InnerException, logLevel: logLevel, methodName: methodName);
                }
            }
        }

        /// <summary>
        /// Einstellungen für den Logger.
        /// </summary>
        public static class LoggerSettings
        {
            /// <summary>
            /// Gibt an ob der Logger den Timestamp loggt.
            /// </summary>
            public static bool LogTimestamp { get; set; }

            /// <summary>
            /// Die zu loggenden Level.
            /// </summary>
            public static OutputLogLevel LogLevel { get; set; }
        }
    }
}
