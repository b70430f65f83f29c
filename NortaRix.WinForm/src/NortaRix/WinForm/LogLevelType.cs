namespace NortaRix.WinForm
{
    /// <summary>
    /// Log levels, numbered like Splat's LogLevel so one converts to the other by a cast.
    /// </summary>
    public enum LogLevelType
    {
        Debug = 1,
        Info,
        Warn,
        Error,
        Fatal
    }
}
