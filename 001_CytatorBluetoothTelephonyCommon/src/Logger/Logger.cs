namespace Cytator.BluetoothTelephony.Common.Logger
{
    /// <summary>
    /// Hands each message to the ILogger the program sets; with none set, messages are dropped.
    /// </summary>
    public static class Logger
    {
        private static ILogger logger;
        private static LogLevel logLevel = LogLevel.Debug;

        public static void SetLogger(ILogger newLogger, LogLevel newLogLevel)
        {
            logger = newLogger;
            logLevel = newLogLevel;
        }

        public static void WriteInfo(string source, string message)
        {
            var current = logger;
            if (current != null && logLevel >= LogLevel.Info)
                current.WriteInfo(source, message);
        }

        public static void WriteDebug(string source, string message)
        {
            var current = logger;
            if (current != null && logLevel >= LogLevel.Debug)
                current.WriteDebug(source, message);
        }

        /// <summary>
        /// Errors pass at every level.
        /// </summary>
        public static void WriteError(string source, string message, string stackTrace = "")
        {
            var current = logger;
            if (current != null)
                current.WriteError(source, message, stackTrace);
        }
    }
}
