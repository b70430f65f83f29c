namespace NortaRix.WinForm
{
    /// <summary>
    /// The program's log, which the framework's loggers (SplatLogger) write to.
    /// </summary>
    public interface LoggerInterface
    {
        void Write(string message, LogLevelType logLevel);

        void Write(Exception exception, string message, LogLevelType logLevel);

        void Write(string message, Type type, LogLevelType logLevel);

        void Write(Exception exception, string message, Type type, LogLevelType logLevel);
    }
}
