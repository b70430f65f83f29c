/*
 * Sorts each log call into one of three category loggers taken from the base class by GetLogger:
 * the level picks the category, and the overloads that take a Type prefix its simple name before
 * passing on, so all four end in the same call.
 */
using System;
using Microsoft.Extensions.Logging;
using NortaRix.WinForm;
using NortaRix.WinForm.Logging;

namespace NortaRix
{
    /// <summary>
    /// The program's log: the framework's per-category files, errors into "error", debug
    /// messages into "debug", the rest into "info".
    /// </summary>
    public class AppLogger : QLogger, LoggerInterface
    {
        public void Write(string message, LogLevelType logLevel)
        {
            Write(null, message, logLevel);
        }

        public void Write(Exception exception, string message, LogLevelType logLevel)
        {
            // Error and every level ranked above it go to "error", Debug alone goes to "debug",
            // and any other level goes to "info".
            var category = logLevel >= LogLevelType.Error ? "error" : logLevel == LogLevelType.Debug ? "debug" : "info";
            // The text goes in as the value of a {Message} placeholder, so braces inside it are
            // printed as written instead of being read as a message template.
            GetLogger(category).Log((LogLevel)logLevel, exception, "{Message}", message);
        }

        public void Write(string message, Type type, LogLevelType logLevel)
        {
            Write(null, message, type, logLevel);
        }

        public void Write(Exception exception, string message, Type type, LogLevelType logLevel)
        {
            Write(exception, type.Name + ": " + message, logLevel);
        }
    }
}
