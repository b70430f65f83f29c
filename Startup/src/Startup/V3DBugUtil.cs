/*
 * Uploads VirLive crash data in the background. Upload starts a cancelable task that scans each
 * crash subfolder and picks those created strictly inside the given time window. For each chosen
 * folder it compresses that folder's files with SevenZipUtil into an archive beside the folder,
 * then runs the bug-report program on that archive. Failures are swallowed, both per folder and
 * for the whole scan.
 */
using VZUtils;
using System;
using System.IO;
using System.Linq;

namespace Startup
{
    public class V3DBugUtil
    {
        /// <summary>
        /// Resolves under the user's local application data folder, and each subfolder here is
        /// handled as one crash.
        /// </summary>
        public static readonly string VirLiveCrashPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\VirLive\\Saved\\Crashes";
        public static CancelableTask Upload(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return CancelableTask.StartNew(new Action(() =>
            {
                // The outer catch also covers a missing crash folder, where EnumerateDirectories
                // throws, so the task ends quietly.
                try
                {
                    var allSubs = Directory.EnumerateDirectories(VirLiveCrashPath);
                    if (allSubs != null && allSubs.Count() > 0)
                    {
                        foreach (var sub in allSubs)
                        {
                            DirectoryInfo di = new DirectoryInfo(sub);
                            // Both bounds are exclusive, so a folder created exactly at startTime
                            // or endTime is skipped.
                            if (di.CreationTime > startTime && di.CreationTime < endTime)
                            {
                                var files = di.EnumerateFiles();
                                if (files != null && files.Count() > 0)
                                {
                                    var fileNames = files.Select(f => f.FullName).ToList();
                                    if (fileNames?.Count > 0)
                                    {
                                        // This inner catch keeps one failing folder from stopping
                                        // the rest of the scan.
                                        try {
                                            // The archive sits beside its crash folder, for
                                            // example Crashes\X becomes Crashes\X.txt.
                                            var file = sub + ".txt";
                                            SevenZipUtil.Create(file, fileNames);
                                            ProcessUtil.Run(bugReportPath, new string[] { "5", file, "null", "true", BugUtil.UniqueId, "1", BugUtil.Version });
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }));
        }

    }
}
