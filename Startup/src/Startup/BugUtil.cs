/*
 * Collects diagnostic files after a session and hands each one to an external reporter executable.
 * Each handoff calls ProcessUtil.Run on that executable with the same seven arguments, varying
 * only the file path and two flag values. Folder paths are built under the user's roaming AppData.
 * ShowBugReport writes an exception plus the HardwareUtil summary to a timestamped file before
 * launching the reporter. The upload tasks share two static flags: UploadCrashFiles sets
 * dmpFileCount, which ExistDump reads, and UploadTxtFiles sets existErrorFile, which
 * UploadDebugFiles reads. So the crash and text-log tasks must finish first for the other uploads
 * to see those flags.
 */
using System;
using System.Text;
using System.IO;
using VZUtils;
using System.Collections.Generic;
using System.Linq;
using NortaRix;
using System.Reflection;

namespace Startup
{
    public class BugUtil
    {
        const int MAX_LEN = 800 * 1024;
        const string SDK_REPORT_KEY_WORD = "Report";
        /// <summary>
        /// Sent as the third reporter argument; until a caller assigns it, the literal text "null"
        /// is sent.
        /// </summary>
        public static string uid { get; set; } = "null";
        /// <summary>
        /// Cache behind UniqueId; stays empty until the property is first read.
        /// </summary>
        private static string uniqueId;

        /// <summary>
        /// 获取或设置当前版本信息
        /// </summary>
        public static string Version { get; private set; }


        /// <summary>
        /// Version of the executing assembly, sent as the last argument of every reporter launch.
        /// </summary>
        static BugUtil()
        {
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Error-log folder that UploadTxtFiles scans for .txt files.
        /// </summary>
        public static string LOG_FOLDER_PATH => ErrorLogFolder;

        // %appdata%/{ApplicationWithVersion}
        private static string Folder
        {
            get
            {
                // The path ends with a backslash, so the sub-folder properties below can append a
                // bare name like "error".
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return $@"{appDataPath}\{Constant.ApplicationWithVersion}\";
            }
        }

        //%appdata%/{ApplicationWithVersion}/error
        private static string ErrorLogFolder
        {
            get
            {
                return Folder + "error";
            }
        }

        /// <summary>
        /// %appdata%/{ApplicationWithVersion}/beauty
        /// </summary>
        private static string BeautyFolder
        {
            get
            {
                return Folder + "beauty";
            }
        }

        //%appdata%/{ApplicationWithVersion}/feature
        private static string FeatureFolder
        {
            get
            {
                return Folder + "feature";
            }
        }

        //%appdata%/{ApplicationWithVersion}/human
        private static string HumanFolder
        {
            get
            {
                return Folder + "human";
            }
        }

        //%appdata%/{ApplicationWithVersion}/memory
        private static string MemoryFolder
        {
            get
            {
                return Folder + "memory";
            }
        }

        //%appdata%/{ApplicationWithVersion}/debug
        private static String DebugFolder
        {
            get
            {
                return Folder + "debug";
            }
        }

        //%appdata%/{ApplicationWithVersion}/info
        private static string InfoFolder
        {
            get
            {
                return Folder + "info";
            }
        }


        private static string EventLogShortName
        {
            get
            {
                // Default file-name suffix for reports written by ShowBugReport when the caller
                // passes no suffix.
                return Constant.ApplicationWithVersion + "_EventLog";
            }
        }

        /// <summary>
        /// The two dump folders and the stream-log folder use fixed names under AppData,
        /// independent of Constant.ApplicationWithVersion.
        /// </summary>
        public static string DMP_FOLDER_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\nortarix\crash";

        public static string DMP_FOLDER2_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\nortarix\crash2";

        public static string STREAM_LOG_FOLDER_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\vzan\nortarix\streamlog";


        /// <summary>
        /// Number of dumps matched in the current session by UploadCrashFiles; a non-zero value
        /// lets ExistDump answer true without rescanning.
        /// </summary>
        private static int dmpFileCount = 0;

        /// <summary>
        /// 是否存在错误日志文件
        /// </summary>
        public static bool existErrorFile = false;

        /// <summary>
        /// 创建文件夹
        /// </summary>
        public static void CreateCrashFolder()
        {
            // Creates only the dump, error and debug folders; the other sub-folders are read but
            // not created here.
            VZUtils.FileUtil.CreateFolderIfNotExist(DMP_FOLDER_PATH);
            VZUtils.FileUtil.CreateFolderIfNotExist(DMP_FOLDER2_PATH);
            VZUtils.FileUtil.CreateFolderIfNotExist(ErrorLogFolder);
            VZUtils.FileUtil.CreateFolderIfNotExist(DebugFolder);
        }


        /// <summary>
        /// 显示错误界面
        /// </summary>
        public static void ShowBugReport(string bugReportPath, string appName, string appVersion, string runTimeRangeStr, Exception error, string suffix = null, string ext = "log")
        {
            // An empty or null suffix falls back to the event-log suffix.
            suffix = string.IsNullOrEmpty(suffix) ? EventLogShortName : suffix;
            var folderPath = Folder;
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // A DllNotFoundException is wrapped in a new Exception whose message is a path label,
            // with the original kept as the inner exception for the formatted output.
            if (error is DllNotFoundException dllNotFoundError)
            {
                error = new Exception("运行目录路径", dllNotFoundError);
            }
            DateTime now = DateTime.Now;
            // The report goes in the base application folder, not ErrorLogFolder.
            var filepath = VZUtils.FileUtil.CreateTimeFilePath(folderPath, suffix, ext);

            // 错误堆栈
            using (var fs = new FileStream(filepath, FileMode.CreateNew, FileAccess.Write, FileShare.ReadWrite))
            {
                // Writes the whole report as UTF-8 in a single WriteLine after building it in
                // memory. CreateNew above throws if a file with the generated name already exists.
                using (var sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    var str = new StringBuilder();

                    str.Append("应用程序名称：").Append(appName).AppendLine();
                    str.Append("应用程序版本：").Append(appVersion).AppendLine();
                    str.Append("提交时间：").Append(now.ToString()).AppendLine();
                    str.Append("系统运行时间段：").Append(runTimeRangeStr).AppendLine();
                    // Runs every WMI query synchronously, so writing a report waits for all
                    // hardware lookups.
                    str.Append(NortaRix.WMI.HardwareUtil.GetAllHardwareInfo()).AppendLine();
                    str.Append("异常信息如下：").AppendLine();
                    str.Append(VZUtils.ExceptionUtil.Format(error)).AppendLine();
                    sw.WriteLine(str.ToString());
                }
            }

            // The reporter is launched only after the file has been closed by the using blocks.
            ShowBugReport(bugReportPath, filepath);
        }

        public static void ShowBugReport(string bugReportPath,string logPath)
        {
            // Report launches pass "true" and "0" as the fourth and sixth arguments, the same pair
            // used for SDK report logs.
            string start = "2";
            ProcessUtil.Run(bugReportPath, new string[] { start, logPath, uid, "true",UniqueId,"0",Version });
        }


        /// <summary>
        /// 是否存在dmp文件
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private static bool ExistDump(DateTime startTime, DateTime endTime)
        {
            // A count left by UploadCrashFiles shortcuts the scan; otherwise dumps in both folders
            // are checked against the time window.
            if (BugUtil.dmpFileCount > 0)
            {
                return true;
            }

            // A dump qualifies only when its creation time falls in the inclusive window; unlike
            // UploadCrashFiles, no minimum size is required here.
            var dmpLogFiles = SearchFilesByExts2(new string[] { DMP_FOLDER_PATH, DMP_FOLDER2_PATH }, ".dmp");
            if (dmpLogFiles != null && dmpLogFiles.Count > 0)
            {
                var dumpsInWindow = from file in dmpLogFiles
                                    let info = new FileInfo(file)
                                    where info.CreationTime >= startTime && info.CreationTime <= endTime
                                    select file;
                if (dumpsInWindow == null)
                {
                    return false;
                }
                return dumpsInWindow.Count() > 0;
            }

            return false;
        }

        private static List<string> SearchFilesByExts2(string[] folders, params string[] exts)
        {
            // Merges the matches from each folder into one list; a null or empty folder array
            // gives an empty list.
            if (folders == null || folders.Length == 0)
            {
                return new List<string>();
            }
            List<string> allFiles = new List<string>();
            foreach (var folder in folders)
            {
                // Folders returning null or no files add nothing.
                var list = VZUtils.FileUtil.SearchFilesByExts(folder, exts);
                if (list != null && list.Count > 0)
                {
                    allFiles.AddRange(list);
                }
            }
            return allFiles;
        }

        /// <summary>
        /// 按指定大小分割文件
        /// </summary>
        /// <param name="sourceFilePath">源文件路径</param>
        /// <param name="outputDirectory">输出目录</param>
        /// <param name="chunkSizeInBytes">大小(字节)</param>
        /// <returns></returns>
        public static List<string> SplitFile(string sourceFilePath, string outputDirectory, int chunkSizeInBytes)
        {
            // The output directory is created first, so parts can be written into a folder that
            // doesn't exist yet.
            if (!Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }

            List<string> partFilePaths = new List<string>();
            using (FileStream sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
            {
                long fileLength = sourceStream.Length;
                // Part count is the length divided by chunk size, rounded up: a 25 MB file in 8 MB
                // chunks gives 4 parts of 8, 8, 8 and 1 MB. An empty file gives 0 parts and an
                // empty list. The chunk size must be positive.
                int totalParts = (int)Math.Ceiling((double)fileLength / chunkSizeInBytes);
                byte[] buffer = new byte[chunkSizeInBytes];
                int bytesRead;
                int partNumber = 1;

                // Each loop iteration writes exactly the bytes just read, so the final part holds
                // only the remainder.
                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // 创建分割文件名
                    string partFileName = $"{Path.GetFileNameWithoutExtension(sourceFilePath)}.part{partNumber}_of_{totalParts}{Path.GetExtension(sourceFilePath)}";
                    // Names follow "{name}.part{n}_of_{total}{ext}", so crash.dmp becomes
                    // crash.part1_of_4.dmp; FileMode.Create overwrites parts left by an earlier
                    // split.
                    string partFilePath = Path.Combine(outputDirectory, partFileName);

                    // 写入分割文件
                    using (FileStream partStream = new FileStream(partFilePath, FileMode.Create, FileAccess.Write))
                    {
                        partStream.Write(buffer, 0, bytesRead);
                    }

                    partFilePaths.Add(partFilePath);
                    Console.WriteLine($"Created part {partNumber} of {totalParts}: {partFilePath}");
                    partNumber++;
                }
            }

            // Paths come back in part order, and callers launch the reporter once per part in that
            // order.
            return partFilePaths; // 返回所有生成的分割文件路径列表
        }

        /// <summary>
        /// 唯一Id
        /// </summary>
        public static string UniqueId
        {
            get
            {
                // Resolved once per process: the machine GUID when it is available, otherwise a
                // random GUID. A fallback value therefore differs between runs.
                if (string.IsNullOrEmpty(uniqueId))
                {
                    var machineGuid = ComputeUtil.GetMachineGuid();
                    if (!string.IsNullOrEmpty(machineGuid))
                    {
                        uniqueId = machineGuid;
                    }
                    else
                    {
                        uniqueId = Guid.NewGuid().ToString();
                    }
                }
                return uniqueId;
            }
        }


        public static void UploadCrashFile(FileInfo file, string bugReportPath)
        {
            // Dump files over 50 MB are not sent at all; files over 10 MB go as 8 MB parts;
            // smaller ones go whole. All launches pass "true" and "1".
            if (file == null)
            {
                return;
            }
            int MAX_LEN_MB_SIZE = 50 * 1024 * 1024;// 允许上传dmp文件大小50M
            int tmp_MAX_LEN_MB_SIZE = 10 * 1024 * 1024;// 允许dmp文件切割的MB大小限制
            const int CUT_NUM = 8 * 1024 * 1024; //超过tmp_MAX_LEN_MB_SIZE文件切割的大小
            if (file.Length > MAX_LEN_MB_SIZE)
            {
                return;
            }

            // Example: a 25 MB dump is split into four parts, and the reporter is launched four
            // times, once per part.
            if (file.Length > tmp_MAX_LEN_MB_SIZE)
            {
                // Parts go under the system temp folder, in a sub-folder named after the dump, so
                // the dump folders themselves are left untouched.
                var dir = Path.Combine(Path.GetTempPath(), Constant.ApplicationWithVersion + "_dmpparts", Path.GetFileNameWithoutExtension(file.FullName));
                var cutFiles = BugUtil.SplitFile(file.FullName, dir, CUT_NUM);
                foreach (var cutFile in cutFiles)
                {
                    string start = "2";
                    ProcessUtil.Run(bugReportPath, new string[] { start, cutFile, uid, "true", UniqueId, "1", Version});
                }
            }
            else
            {
                string start = "2";
                ProcessUtil.Run(bugReportPath, new string[] { start, file.FullName, uid, "true", UniqueId, "1", Version });
            }
        }


        public static CancelableTask UploadCrashFiles(string bugReportPath, string appName, string appVer, string runTimeRangeStr, DateTime st, DateTime et)
        {
            DateTime startTime = st;
            // Extends the window by one minute so dumps created up to a minute after the given end
            // time still count for this session.
            DateTime endTime = et.AddMinutes(1);

            return CancelableTask.StartNew(() =>
            {
                // Runs on a background task; the dump scan, uploads and count update all happen
                // inside it.
                var dmpFiles = SearchFilesByExts2(new string[] { DMP_FOLDER_PATH, DMP_FOLDER2_PATH }, ".dmp");//搜索目录文件
                if (dmpFiles != null && dmpFiles.Count > 0)
                {
                    int sessionDumpCount = 0;
                    dmpFiles.ForEach(f =>
                    {
                        var file = new FileInfo(f);
                        // Dumps of 800 KB or less are ignored; the same limit as MAX_LEN, written
                        // out here.
                        var crashCheckEnable = file.Length > 800 * 1024L;
                        var isThisAppCreateDmpFile = file.CreationTime >= startTime && file.CreationTime <= endTime;//本次时间段
                        var crashEnable = crashCheckEnable && isThisAppCreateDmpFile;
                        if (crashEnable)
                        {
                            sessionDumpCount++;
                            UploadCrashFile(file, bugReportPath);
                        }
                    });
                    // Overwrites the shared count with this session's matches, including 0, so
                    // ExistDump then rescans instead of short-circuiting.
                    BugUtil.dmpFileCount = sessionDumpCount;//只有创建日期是这次创建的dmp文件才需要创建dll.log上传

                    if (BugUtil.dmpFileCount > 0)
                    {
                        string dllLog = "";
                        // Reading the graphics-engine config is best effort; any failure leaves
                        // the message empty and the report is still written.
                        try
                        {
                            //如果gpu错误的时候会产生dmp文件。并且更改启动
                            string graphicsEngineFilePath = Constant.ConfigDataDirectory + @"\graphics_engine.cfg";
                            if(VZUtils.FileUtil.IsFileExist(graphicsEngineFilePath))
                            {
                                dllLog = System.IO.File.ReadAllText(graphicsEngineFilePath);
                            }
                        }
                        catch { }

                        // Sends a companion text report whose exception message is the config
                        // file's text, with a "_dmp" suffix and .txt extension, only when at least
                        // one dump was uploaded.
                        ShowBugReport(bugReportPath, appName, appVer, runTimeRangeStr, new Exception(dllLog), Constant.ApplicationWithVersion + "_dmp", "txt");
                    }
                }
            });
        }

        /// <summary>
        /// 上传美颜文件
        /// </summary>
        /// <returns></returns>
        public static CancelableTask UploadBeautyFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            // The Beauty, Feature, Human, Memory and Info uploads differ only in the folder they
            // pass to SearchAndUploadTxtFiles.
            return SearchAndUploadTxtFiles(BeautyFolder, bugReportPath, startTime, endTime);
        }

        /// <summary>
        /// 上传特征文件
        /// </summary>
        /// <returns></returns>
        public static CancelableTask UploadFeatureFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return SearchAndUploadTxtFiles(FeatureFolder, bugReportPath, startTime, endTime);
        }

        /// <summary>
        /// 上传人脸数据文件
        /// </summary>
        /// <returns></returns>
        public static CancelableTask UploadHumanFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return SearchAndUploadTxtFiles(HumanFolder, bugReportPath, startTime, endTime);
        }

        /// <summary>
        /// 上传内存文件
        /// </summary>
        /// <returns></returns>
        public static CancelableTask UploadMemoryFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return SearchAndUploadTxtFiles(MemoryFolder, bugReportPath, startTime, endTime);
        }

        /// <summary>
        /// 上传Info文件
        /// </summary>
        public static CancelableTask UploadInfoFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return SearchAndUploadTxtFiles(InfoFolder, bugReportPath, startTime, endTime);
        }

        /// <summary>
        /// 搜索txt文件并且上传
        /// </summary>
        /// <returns></returns>
        public static CancelableTask SearchAndUploadTxtFiles(string folder, string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return CancelableTask.StartNew(() =>
            {
                // The folder is searched before the dump check, but its files are sent only if a
                // dump exists for the window.
                List<string> files = FileUtil.SearchFilesByExts(folder, ".txt");

                // Relies on ExistDump, which shortcuts on dmpFileCount only if UploadCrashFiles
                // has already finished.
                if (ExistDump(startTime, endTime))//如果本次有dmp文件则直接上传
                {
                    if (files != null && files.Count > 0)
                    {
                        files.ForEach(f =>
                        {
                            try
                            {
                                var file = new FileInfo(f);
                                // A file must be created inside the window and be longer than 3
                                // bytes; exceptions for one file are swallowed so the rest still
                                // upload.
                                if (file.CreationTime >= startTime && file.CreationTime <= endTime && file.Length > 3)
                                {
                                    string start = "2";
                                    ProcessUtil.Run(bugReportPath, new string[] { start, f, uid, "false", UniqueId, "0", Version });
                                }
                            }
                            catch
                            {
                            }
                        });
                    }
                }
            });
        }

        public static void UploadDebugFile(FileInfo file, string bugReportPath)
        {
            if (file == null)
            {
                return;
            }
            // Same size limits as UploadCrashFile, but launches pass "false" and "0".
            int MAX_LEN_MB_SIZE = 50 * 1024 * 1024;// 允许上传dmp文件大小50M
            int tmp_MAX_LEN_MB_SIZE = 10 * 1024 * 1024;// 允许dmp文件切割的MB大小限制
            const int CUT_NUM = 8 * 1024 * 1024; //超过tmp_MAX_LEN_MB_SIZE文件切割的大小
            if (file.Length > MAX_LEN_MB_SIZE)
            {
                return;
            }

            if (file.Length > tmp_MAX_LEN_MB_SIZE)
            {
                // Parts are written beside the source file, so they stay in the debug folder after
                // upload.
                var dir = Path.GetDirectoryName(file.FullName);
                var cutFiles = BugUtil.SplitFile(file.FullName, dir, CUT_NUM);
                foreach (var cutFile in cutFiles)
                {
                    string start = "2";
                    ProcessUtil.Run(bugReportPath, new string[] { start, cutFile, uid, "false", UniqueId, "0", Version });
                }
            }
            else
            {
                string start = "2";
                ProcessUtil.Run(bugReportPath, new string[] { start, file.FullName, uid, "false", UniqueId, "0", Version });
            }
        }

        /// <summary>
        /// 上传debug文件
        /// </summary>
        public static CancelableTask UploadDebugFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return CancelableTask.StartNew(() =>
            {
                var files = VZUtils.FileUtil.SearchFilesByExts(DebugFolder, new string[] { ".txt" });
                // Debug files are sent when the session has a dump or when UploadTxtFiles has
                // already flagged an error log.
                if (ExistDump(startTime, endTime) || existErrorFile)//如果本次有dmp文件则直接上传
                {
                    if (files != null && files.Count > 0)
                    {
                        files.ForEach(f =>
                        {
                            try
                            {
                                var file = new FileInfo(f);
                                if (file.CreationTime >= startTime && file.CreationTime <= endTime && file.Length > 3)
                                {
                                    UploadDebugFile(file, bugReportPath);
                                }
                            }
                            catch
                            {
                            }
                        });
                    }
                }
            });
        }

        /// <summary>
        /// 搜索日志并且上传
        /// </summary>
        /// <returns></returns>
        public static CancelableTask UploadTxtFiles(string bugReportPath, DateTime startTime, DateTime endTime)
        {
            return CancelableTask.StartNew(() =>
            {
                // First pass: error logs from the window whose names don't contain "Report",
                // matched case-insensitively.
                var files = FileUtil.SearchFilesByExts(LOG_FOLDER_PATH, new string[] { ".txt" });
                if (files != null && files.Count > 0)
                {
                    foreach (var txtFile in files)
                    {
                        try
                        {
                            var file = new FileInfo(txtFile);
                            if (file.CreationTime >= startTime && file.CreationTime <= endTime && file.Length > 3 && file.Name.IndexOf(SDK_REPORT_KEY_WORD, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                // Sets the shared flag read by UploadDebugFiles; once set, it is
                                // never cleared in the code here.
                                if (!existErrorFile)
                                {
                                    existErrorFile = true;
                                }
                                string start = "2";
                                ProcessUtil.Run(bugReportPath, new string[] { start, txtFile, uid, "false", UniqueId, "0", Version });
                            }
                        }
                        catch
                        {
                        }
                    }
                }


                // Second pass: logs whose names contain "Report" are sent with "true" regardless
                // of creation time. One try wraps the whole loop, so an exception skips every
                // remaining SDK log.
                try
                {
                    //上传SDK的报错
                    var sdkReportlogs = FileUtil.SearchFilesByExts(LOG_FOLDER_PATH, new string[] { ".txt" });
                    foreach (var sdkFile in sdkReportlogs)
                    {
                        var sdkFileInfo = new FileInfo(sdkFile);
                        // The Exists check covers files removed between the search and this check.
                        if (sdkFileInfo.Exists && sdkFileInfo.Length > 3 && sdkFileInfo.Name.IndexOf(SDK_REPORT_KEY_WORD, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            if (!existErrorFile)
                            {
                                existErrorFile = true;
                            }
                            string start = "2";
                            ProcessUtil.Run(bugReportPath, new string[] { start, sdkFile, uid, "true", UniqueId, "0", Version });
                        }
                    }
                }
                catch
                {
                }
            });
        }


        /// <summary>
        /// Deletes stream-log .txt files created more than 7 days ago; each deletion failure is
        /// swallowed, so locked files are left for a later run.
        /// </summary>
        public static CancelableTask DeleteStreeamLog()
        {
            return CancelableTask.StartNew(() =>
            {
                var files = FileUtil.SearchFilesByExts(STREAM_LOG_FOLDER_PATH, new string[] { ".txt" });
                if (files != null && files.Count > 0)
                {
                    files.ForEach(f =>
                    {
                        try
                        {
                            var file = new FileInfo(f);
                            // Age is measured from creation time: a file created 7.5 days ago is
                            // deleted, one created 6 days ago is kept.
                            if((DateTime.Now - file.CreationTime).TotalDays > 7)
                            {
                                try
                                {
                                    File.Delete(f);
                                }
                                catch { }
                            }
                        }
                        catch
                        {
                        }
                    });
                }
            });
        }
    }
}
