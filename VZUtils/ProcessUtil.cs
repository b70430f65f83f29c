using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VZUtils
{
    /// <summary>
    /// Starting other programs, with their arguments quoted.
    /// </summary>
    public static class ProcessUtil
    {
        /// <summary>
        /// A process for exe with the given arguments, not yet started; each argument is quoted
        /// where it holds a space.
        /// </summary>
        public static Process CreateProcess(string exe, params string[] args)
        {
            return new Process
            {
                StartInfo = new ProcessStartInfo(exe, JoinArguments(args))
                {
                    UseShellExecute = false,
                    WorkingDirectory = System.IO.Path.GetDirectoryName(exe)
                }
            };
        }

        /// <summary>
        /// Starts exe with the arguments and returns at once (null when it cannot be started).
        /// </summary>
        public static Process Run(string exe, string[] args)
        {
            try
            {
                var p = CreateProcess(exe, args);
                p.Start();
                return p;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// One command line of the arguments: an empty one or one with a space, quote or backslash
        /// is put in quotes, its quotes escaped and its trailing backslashes doubled (read alike by
        /// Windows and by Mono, which treats a bare backslash as an escape).
        /// </summary>
        public static string JoinArguments(IEnumerable<string> args)
        {
            return string.Join(" ", (args ?? Enumerable.Empty<string>()).Select(a =>
            {
                a = a ?? "";
                if (a.Length > 0 && a.IndexOfAny(new[] { ' ', '\t', '"', '\\' }) < 0)
                {
                    return a;
                }
                var trailing = a.Length - a.TrimEnd('\\').Length;
                return "\"" + a.Replace("\"", "\\\"") + new string('\\', trailing) + "\"";
            }));
        }
    }
}
