using System;
using System.Diagnostics;
using System.Text;

namespace VZUtils
{
    /// <summary>
    /// Exception texts for reports.
    /// </summary>
    public static class ExceptionUtil
    {
        /// <summary>
        /// The exception's type, message and stack, then the same for each inner exception.
        /// </summary>
        public static string Format(Exception e)
        {
            var sb = new StringBuilder();
            for (var level = 0; e != null; level++, e = e.InnerException)
            {
                if (level > 0)
                {
                    sb.AppendLine("---- 内部异常 ----");
                }
                sb.Append(e.GetType().FullName).Append(": ").AppendLine(e.Message);
                if (!string.IsNullOrEmpty(e.StackTrace))
                {
                    sb.AppendLine(e.StackTrace);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The messages of the Application event log's errors between from and to that name
        /// exeName, one block each; "" when there are none or the log cannot be read (as on a
        /// system without the Windows event log).
        /// </summary>
        public static string ReadErrorEventLog(string exeName, DateTime from, DateTime to)
        {
            var sb = new StringBuilder();
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return "";
                }
                using (var log = new EventLog("Application"))
                {
                    foreach (EventLogEntry entry in log.Entries)
                    {
                        if (entry.EntryType == EventLogEntryType.Error && entry.TimeGenerated >= from && entry.TimeGenerated <= to
                            && entry.Message != null && entry.Message.IndexOf(exeName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            sb.Append(entry.TimeGenerated).Append(' ').Append(entry.Source).AppendLine();
                            sb.AppendLine(entry.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return sb.ToString();
        }
    }
}
