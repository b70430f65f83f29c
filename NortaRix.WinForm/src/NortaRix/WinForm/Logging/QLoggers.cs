/*
 * Sets up file logging through Serilog. The QLogger constructor builds the global Log.Logger with
 * one file sink per category. Each sink is filtered to events whose source context is that
 * category. The constructor also stores a logger per category from a shared SerilogLoggerProvider.
 * UseQLog hands the stored provider, or a fresh one, to the host. The logger and path tables are
 * static, so every QLogger instance shares them.
 */
using Serilog;
using Microsoft.Extensions.Hosting;
using Serilog.Extensions.Hosting;
using Serilog.Sinks.File;
using Serilog.Configuration;
using Serilog.Filters;
using Serilog.Core;
using Serilog.Extensions.Logging;
using System;
using System.IO;
using Serilog.Events;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Security.AccessControl;
using Microsoft.Extensions.Configuration;

namespace NortaRix.WinForm.Logging
{
    public static class QLoggerExtensions
    {
        public static IHostBuilder UseQLog(this IHostBuilder builder)
        {
            // Provider is assigned only by the QLogger constructor; without a QLogger the host logs
            // through the static Serilog logger alone.
            var provider = QLogger.Provider ?? new SerilogLoggerProvider(null, false);

            var collection = new LoggerProviderCollection();

            collection.AddProvider(provider);

            SerilogHostBuilderExtensions.UseSerilog(builder, (Serilog.ILogger?)null, false, collection);

            return builder;

        }

    }

    public abstract class QLogger
    {

        /// <summary>
        /// Keyed by category name; filled once per constructor call, and Add throws on a category
        /// already present, including a repeated entry in levels.
        /// </summary>
        private static Dictionary<string, Microsoft.Extensions.Logging.ILogger> loggers = new Dictionary<string, Microsoft.Extensions.Logging.ILogger>();

        private static Dictionary<string, string> loggerPaths = new Dictionary<string, string>();


        public QLogger(string logPath = "", string shortName = "nortarix", string[] levels = null)
        {

            if (string.IsNullOrWhiteSpace(logPath))
            {
                // With no path given, logs go under ApplicationData plus a folder named by
                // shortName, "nortarix" by default.
                logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + shortName;
            }

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            // Everything from Debug upward is kept, except sources starting with "Microsoft",
            // which are cut down to Warning and above.
            var loggerConfig = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                .Enrich.FromLogContext()
                 .Enrich.With<ThreadIdEnricher>();

            CreateNortaRixLogConfig(loggerConfig, logPath, shortName, levels);

            // Replaces the process-wide Serilog logger; a SerilogLoggerProvider built with a null
            // logger writes through this static Log.Logger.
            Log.Logger = loggerConfig.CreateLogger();

            var provider2 = new SerilogLoggerProvider(null, false);
            QLogger.Provider = provider2;

            // Same default list as CreateNortaRixLogConfig, so the categories given file sinks and
            // those given loggers match.
            if (levels == null)
            {
                levels = new string[] { "error", "info", "debug", "beauty", "feature", "human" };
            }

            foreach (var item in levels)
            {
                // The category name becomes the logger's source context, which is what the filter
                // in CreateNortaRixLogFilter matches, so the "info" logger reaches only the info
                // file.
                var logger = provider2.CreateLogger(item);
                loggers.Add(item, logger);
            }

        }



        public Microsoft.Extensions.Logging.ILogger GetLogger(string category)
        {
            // Throws KeyNotFoundException for a category not created by the constructor.
            return loggers[category];
        }

        public string GetLoggerPath(string category)
        {
            return loggerPaths[category];
        }


        public static SerilogLoggerProvider Provider;

        private static LoggerConfiguration CreateNortaRixLogConfig(LoggerConfiguration lc, string folder, string prefix = "nortarix", string[] levels = null)
        {

            var logLevels = new string[] { "error", "info", "debug", "beauty", "feature", "human" };

            if (levels != null)
            {
                logLevels = levels;
            }

            foreach (var item in logLevels)
            {
                lc = CreateNortaRixLogWirteToFile(lc, folder, item, prefix);
            }

            return lc;
        }

        private static LoggerConfiguration CreateNortaRixLogWirteToFile(LoggerConfiguration lc2, string folder, string category, string prefix)
        {

            string root = folder;
            // For category "info" and prefix "nortarix" this gives
            // folder\info\nortarix_info_<yyyyMMddHHmmssfff>.txt, so each start opens a new file.
            string path = Path.Combine(root, $"{category}/{prefix}_{category}_{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.txt");
            // Like loggers, a category already recorded makes Add throw, and this runs before the
            // loggers are created.
            loggerPaths.Add(category, path);

            // Each category gets its own sub-logger accepting Verbose, but the parent's Debug
            // minimum still drops Verbose events first.
            return lc2.WriteTo.Logger(lc =>
            {
                lc = CreateNortaRixLogFilter(lc, category);
                // Files roll at 9 MB (9 × 1024 × 1024 = 9,437,184 bytes), at most 31 files are
                // kept and none older than 30 days. Shared mode lets several processes write to
                // the same file, and writes are flushed every second.
                lc.WriteTo.File(path, rollOnFileSizeLimit: true, fileSizeLimitBytes: 1024 * 1024 * 9, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.ff} [{ThreadId}] {Message:lj}{NewLine}{Exception}", shared: true, flushToDiskInterval: TimeSpan.FromSeconds(1), retainedFileCountLimit: 31, retainedFileTimeLimit: TimeSpan.FromDays(30));
                return;
            }, LogEventLevel.Verbose, null);
        }

        private static LoggerConfiguration CreateNortaRixLogFilter(LoggerConfiguration lc, string category)
        {
            // FromSource matches a source context equal to the category or starting with the
            // category followed by a dot.
            return lc.Filter.ByIncludingOnly(Serilog.Filters.Matching.FromSource(category));
        }
    }

    /// <summary>
    /// Supplies the ThreadId used in the file output template, as the managed thread id padded to
    /// six digits, so thread 7 prints as 000007; an existing ThreadId property is left as is.
    /// </summary>
    public class ThreadIdEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty(
                    "ThreadId",
                    System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("D6")
                ));
        }
    }
}
