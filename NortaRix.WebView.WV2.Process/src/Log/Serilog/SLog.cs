/*
 * Sets up the process-wide Serilog logger and exposes it through a static accessor used by the
 * other classes. Output goes to the trace listeners and to a timestamped text file under the
 * roaming application data folder.
 */
using Serilog;
using Serilog.Events;
using System;
using System.IO;

namespace NortaRix.Log.Serilog
{
    class SLog
    {
        /// <summary>
        /// Reads the global Serilog logger on every access, so callers see whatever Initizlize
        /// installed, and Serilog's default logger before that.
        /// </summary>
        public static ILogger Logger => global::Serilog.Log.Logger;

        public static void Initizlize(string subFolder, string name)
        {
            // For example, subFolder "webview" gives %AppData%\nortarix\plugins\log\webview. The
            // folder is created when it is missing.
            string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "nortarix", "plugins", "log", subFolder);
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }
            // Each run writes a new file named after name plus a 17-digit local timestamp. It
            // rolls at 10 MiB (1024 * 1024 * 10 = 10485760 bytes), keeps two files and flushes
            // every second.
            var logSettings = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning) // 忽略MS发出的，信息低于Warning级别的日记
                .Enrich.FromLogContext()
                .WriteTo.Trace()
                .WriteTo.File(
                    Path.Combine(logFolder, $"{name}-{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.txt"),
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    shared: true,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 2,
                    flushToDiskInterval: TimeSpan.FromSeconds(1),
                    fileSizeLimitBytes: 1024 * 1024 * 10
                    );

            // Replaces the global logger, so anything logged before this line went to the previous
            // one.
            global::Serilog.Log.Logger = logSettings.CreateLogger();
        }
    }
}
