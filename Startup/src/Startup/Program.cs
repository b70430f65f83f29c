/*
 * Launches the child application in the "app" folder and watches it until it exits for good, then
 * gathers crash data and uploads logs. Main sets the working directory, hooks two assembly
 * resolvers that load libraries from subfolders, checks that VZUtils.dll is present and calls
 * Start. Start runs the child in a loop, starting a crash-server helper and polling the child once
 * a second. The child's redirected standard output can carry JSON messages that ask for a restart
 * with a new command line or that set values used in reports. After the last run, Start writes an
 * exit summary, shows bug reports for error event-log entries and uploads log files, and Main then
 * kills any helper processes that are still running.
 */
using NortaRix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VZUtils;

namespace Startup
{
    internal class Program
    {
        /// <summary>
        /// Start fills these four fields and ShowCrashReport and CheckDeps read them, so any report
        /// raised before Start sets them carries empty strings.
        /// </summary>
        static string bugReportPath = "";
        static string appName = "";
        static string appVer = "";
        static string runTimeRangeStr = "";

        /// <summary>
        /// Set on the output-reading thread when a "restart" message arrives, and cleared at the
        /// top of each pass of Start's loop, which repeats while it is true.
        /// </summary>
        private static bool restart = false;
        /// <summary>
        /// Holds the command line from the latest restart message; null makes a restart run the
        /// child with no arguments.
        /// </summary>
        private static CommandLine commandLine = null;
        /// <summary>
        /// Kept so that Start can forward the launcher's own arguments, but only on the first
        /// launch.
        /// </summary>
        private static string[] args;
        static void Main(string[] args)
        {
            // Registered first so that types from probed subfolders can be found as soon as
            // anything loads them.
            AssemblyLoadContext.Default.Resolving += ResolveAssembly;
            Program.args = args;

            try
            {
                // 设置工作目录，解决双击视频文件打开到其他位置的问题
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception e)
            {
                Trace.WriteLine("set work directory error" + e.Message);
            }
            // Start calls into VZUtils, so the file is checked here and a message box is shown,
            // instead of failing on a load error.
            var libPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app", "VZUtils.dll");
            if (!File.Exists(libPath))
            {
                MessageBox.Show($"找不到文件{libPath}\r\n当前目录：{AppDomain.CurrentDomain.BaseDirectory}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            
            // Resolves VZUtils, LibWinForm and Utils.UI from the app folder, which Start needs.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            
            // Helpers are killed both on ApplicationExit and after Start returns; the second call
            // does nothing because the first one clears the list.
            Application.ApplicationExit += Application_ApplicationExit;
            Start();
            KillAllCrashProcess();
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            KillAllCrashProcess();
        }

        /// <summary>
        /// Crash-server processes started by RunCrashServer; each one is added when started and
        /// removed by its task once it exits.
        /// </summary>
        private static readonly List<Process> nortarixCrashProcessList = new List<Process>();

        /// <summary>
        /// 杀死sinsam启动的boom进程
        /// </summary>
        private static void KillAllCrashProcess()
        {
            // Kill errors, such as a process that has already exited, are swallowed so that every
            // entry is still tried before the list is cleared.
            if (nortarixCrashProcessList?.Count > 0)
            {
                foreach (var process in nortarixCrashProcessList)
                {
                    try
                    {
                        process?.Kill();
                    }
                    catch
                    {
                        // ignored
                    }
                }

                nortarixCrashProcessList.Clear();
            }
        }

        /// <summary>
        /// Probes each semicolon-separated folder in the SubdirectoriesToProbe app-context data,
        /// relative to the base directory. For example, "app;app\bin" and name Foo try app\Foo.dll
        /// and then app\bin\Foo.dll, and the first one found is loaded. If the setting is absent or
        /// no file matches, it returns null so that loading fails normally.
        /// </summary>
        private static Assembly ResolveAssembly(AssemblyLoadContext context, AssemblyName name)
        {
            //获取探测子目录
            if (!(AppContext.GetData("SubdirectoriesToProbe") is string folders) || string.IsNullOrEmpty(folders))
            {
                return null;
            }

            // An empty segment, for example from a trailing ';', combines to the base directory
            // itself.
            foreach (var item in folders.Split(';'))
            {
                //拼接dll文件路径
                var path = Path.Combine(AppContext.BaseDirectory, item, name.Name + ".dll");

                if (File.Exists(path))
                    return context.LoadFromAssemblyPath(path);
            }

            return null;
        }

        /// <summary>
        /// NoInlining keeps Start from being compiled into Main, so the VZUtils types it uses are
        /// resolved only when Start runs, after the file check and the resolve handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Start()
        {
            // Makes the legacy code-page encodings available through Encoding.GetEncoding for the
            // rest of the process.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // MinValue marks "not yet set", so startTime comes from the first run only and the
            // reported time range spans every restart, while endTime is overwritten after each
            // run.
            DateTime startTime = DateTime.MinValue, endTime = DateTime.Now;
            // notRespondingTime counts consecutive one-second polls in which the child did not
            // respond and goes back to 0 once it responds, so the report shows the last streak; it
            // is not reset between restarts.
            int notRespondingTime = 0, exitCode = 0;
            try
            {
                // The library paths are assigned before any JSON or 7z work that uses them.
                JsonUtil.DllPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    "app", "Newtonsoft.Json.dll");
                SevenZipUtil.SevenZipDllPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                    "app", "libraries",
                    "7z.dll");
                // Each pass of this loop is one run of the child process.
                do
                {
                    // The flag is copied and then cleared, so a restart message received during
                    // this run starts a fresh pass.
                    var isRestart = restart;
                    restart = false;
                    var restartTime = DateTime.Now;
                    // This local array hides the field, so clearing it on a restart leaves
                    // Program.args unchanged.
                    var args = Program.args;
                    string param = "";
                    // The first launch passes the launcher's own arguments joined by spaces (quoted
                    // as ProcessUtil quotes them, so a file path reaches the child whole). A
                    // restart clears them and uses the command line the child sent. With no
                    // command line the restart runs with no arguments.
                    if (!isRestart && args.Length > 0)
                    {
                        param = ProcessUtil.JoinArguments(args);
                    }
                    else if (isRestart && commandLine != null)
                    {
                        args = new string[]
                        {
                        };
                        param = commandLine.Format();
                    }

                    const string NORTARIX_DIR = "app";
                    // The app folder is taken from the path of the launcher's own executable
                    // (command-line element 0), not from BaseDirectory.
                    string dir = Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]),
                        NORTARIX_DIR);
                    var linkFileType = LinkFileType.UNKNOW;
                    if (!isRestart && args.Length > 0)
                    {
                        try
                        {
                            if (FileUtil.IsFileExist(args[0]))
                            {
                                linkFileType = LinkFileType.NORTARIX;
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    var nortarixFileName = Path.Combine(dir, "nortarix.exe");
                    if (linkFileType == LinkFileType.UNKNOW)
                    {
                        linkFileType = LinkFileType.NORTARIX;
                    }

                    try
                    {
                        // A non-empty compatibility layer for nortarix.exe starts a helper, waiting
                        // at most 1.5 s. Any failure is ignored so the launch still goes ahead.
                        var val = GetAppCompatFlagsValue(nortarixFileName);
                        if (!string.IsNullOrEmpty(val))
                        {
                            var p = ProcessUtil.CreateProcess(
                                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateAppCompatFlag.exe"),
                                nortarixFileName);
                            p.Start();
                            p.WaitForExit(1500);
                        }
                    }
                    catch
                    {
                        // ignored
                    }

                    // The crash server, native, broswer and bin paths all sit inside the app
                    // folder.
                    var crashFileName = Path.Combine(dir, "NortarixCrashServer.exe");
                    var nativePath = Path.Combine(dir, "native");
                    var broswerPath = Path.Combine(dir, "broswer");
                    var binPath = Path.Combine(dir, "bin");
                    bugReportPath = Path.Combine(dir, "BugReport.exe");
                    // The child's product name and file version become appName and appVer for
                    // every report; a missing executable throws here, and the outer catch shows
                    // the error.
                    FileVersionInfo nortarixFileVer = FileVersionInfo.GetVersionInfo(nortarixFileName);
                    appName = nortarixFileVer.ProductName;
                    appVer = nortarixFileVer.FileVersion;
                    BugUtil.CreateCrashFolder();
                    // The helper starts on a background task, so the child is launched without
                    // waiting for it.
                    RunCrashServer(crashFileName);
                    ProcessStartInfo sInfo = new ProcessStartInfo
                    {
                        ErrorDialog = true,
                        FileName = nortarixFileName,
                        Arguments = param,
                        WorkingDirectory = dir
                    };
                    // The child inherits the launcher's PATH with native, bin and broswer
                    // appended, so it can find DLLs in those folders; daemonPID passes the
                    // launcher's process id to it.
                    var path = sInfo.EnvironmentVariables["Path"];
                    sInfo.EnvironmentVariables["Path"] =
                        path + $";{nativePath};{binPath};{broswerPath}";
                    sInfo.EnvironmentVariables.Add("daemonPID", Process.GetCurrentProcess().Id.ToString());
                    // Shell execution must be off for output redirection and the edited
                    // environment to apply.
                    sInfo.UseShellExecute = false;
                    sInfo.RedirectStandardOutput = true;
                    sInfo.RedirectStandardError = true;

                    // The handlers are attached before the asynchronous reads begin, so no line
                    // arrives before a handler is present.
                    using (Process p = System.Diagnostics.Process.Start(sInfo))
                    {
                        p.OutputDataReceived += Process_OutputDataReceived;
                        p.ErrorDataReceived += Process_ErrorDataReceived;
                        p.BeginOutputReadLine();
                        p.BeginErrorReadLine();
                        var bugSb = new StringBuilder();
                        bugSb.Append("应用程序名称：").Append(appName).AppendLine();
                        bugSb.Append("应用程序版本：").Append(appVer).AppendLine();
                        bugSb.Append("时间：").Append(restartTime.ToString()).AppendLine();
                        bugSb.Append(NortaRix.WMI.HardwareUtil.GetAllHardwareInfo()).AppendLine();
                        // Responding is only checked while the child is alive; the loop ends when
                        // a one-second wait sees it exit.
                        do
                        {
                            if (!p.HasExited)
                            {
                                if (!p.Responding)
                                {
                                    notRespondingTime += 1;
                                }
                                else if (notRespondingTime > 0)
                                {
                                    notRespondingTime = 0;
                                }
                            }
                        } while (!p.WaitForExit(1000));
                        // The timed wait returns before the redirected output has drained; this
                        // one waits for it, so a restart line sent just before exit is read.
                        p.WaitForExit();

                        // Runs after every child exit, including the runs that lead to a restart.
                        WindowsApi.ShowTask(); // 显示任务栏
                        if (startTime == DateTime.MinValue)
                        {
                            startTime = p.StartTime;
                        }

                        endTime = p.ExitTime;

                        exitCode = p.ExitCode;
                    }
                } while (restart);

                // Reached only after a run that did not ask for a restart.
                var crashSb = new StringBuilder();
                var startTime1 = startTime;
                var endTime1 = endTime;
                crashSb.Append("退出码=").Append(exitCode).AppendLine();
                // The time range is the first run's start and the last run's exit joined by "-",
                // and it is also passed to the crash upload and to bug reports.
                runTimeRangeStr = startTime1.ToChineseDateTimeString(false) + "-" +
                                  endTime1.ToChineseDateTimeString(false);
                crashSb.Append("程序运行时间=").Append(runTimeRangeStr).AppendLine();
                crashSb.Append("程序无响应持续时间=").Append(notRespondingTime).Append("秒").AppendLine();
                // Reads error event-log entries for the two executables in the run window; either
                // result may be null or empty.
                var event1 = ExceptionUtil.ReadErrorEventLog("nortarix.exe",
                    startTime1,
                    endTime1);
                // 打印系统日志
                var event2 = ExceptionUtil.ReadErrorEventLog("sinsame.exe",
                    startTime1,
                    endTime1);
                // Adds one numbered row per log to crashSb and raises a bug report for each
                // non-empty one.
                ShowCrashReport(crashSb, event1, event2);
                // 等待上传日志
                System.Threading.Thread.Sleep(1500);
                // End time moves to now, so the uploads also cover files written during the 1.5 s
                // wait.
                endTime1 = DateTime.Now;
                // Each upload returns a Task or null; ?.Wait() runs them one after another and
                // skips a null.
                BugUtil.UploadFeatureFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadHumanFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadMemoryFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadBeautyFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadCrashFiles(bugReportPath, appName, appVer, runTimeRangeStr, startTime1, endTime1)
                    ?.Wait();
                BugUtil.UploadTxtFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadInfoFiles(bugReportPath, startTime1, endTime1)?.Wait();
                BugUtil.UploadDebugFiles(bugReportPath, startTime1, endTime1)?.Wait();

                // V3D 上报问题
                V3DBugUtil.Upload(bugReportPath, startTime1, endTime1)?.Wait();

                // 删除日志推流拉流日志
                BugUtil.DeleteStreeamLog()?.Wait();
            }
            catch (Exception e)
            {
                // Any exception from the launch, the reporting or the uploads ends Start here, and
                // the steps after the failing one do not run.
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the output-reading thread for each line. Lines that contain {"type" are parsed
        /// as OutputConsoleData, for example {"type":"restart","data":{"commandLine":"..."}}, where
        /// the commandLine string is itself JSON read into CommandLine. Other lines, and parse
        /// errors, are ignored.
        /// </summary>
        private static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (string.IsNullOrEmpty(e?.Data))
            {
                return;
            }

            if (e?.Data?.IndexOf("{\"type\"") >= 0)
            {
                try
                {
                    Trace.WriteLine("nortarix watch args:" + e.Data);
                    var consoleData = e.Data.JsonToT<OutputConsoleData>();
                    if (consoleData.type == "user")
                    {
                        if (consoleData.data != null && consoleData.data.TryGetValue("uid", out var uid))
                        {
                            // A null uid value is stored as the text "null".
                            BugUtil.uid = uid?.ToString() ?? "null";
                        }
                    }
                    else if (consoleData.type == "restart")
                    {
                        if (consoleData.data != null &&
                            consoleData.data.TryGetValue("commandLine", out var value) &&
                            !string.IsNullOrEmpty(value?.ToString()))
                        {
                            // This runs on the output-reading thread. The Start loop reads restart
                            // after the child exits and its output has drained.
                            commandLine = value?.ToString().JsonToT<CommandLine>();
                            restart = true;
                        }
                    }
                    else if (consoleData.type == "applicationIndex")
                    {
                        if (consoleData.data != null &&
                            consoleData.data.TryGetValue("index", out var indexValue))
                        {
                            var str = (indexValue?.ToString() ?? "");
                            // An index that does not parse as an int leaves
                            // Constant.ApplicationIndex unchanged.
                            if (int.TryParse(str, out var index))
                            {
                                Constant.ApplicationIndex = index;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获取AppCompatFlags的Layers
        /// </summary>
        /// <returns></returns>
        static string GetAppCompatFlagsValue(string exePath)
        {
            // 打开注册表项
            try
            {
                // Looks up the value named by the full exe path under the current user's
                // AppCompatFlags\Layers key; a missing key or value, or any error, gives "".
                using (Microsoft.Win32.RegistryKey key =
                       Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser
                           , Microsoft.Win32.RegistryView.Default)
                           ?.OpenSubKey(
                               @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers"))
                {
                    return key?.GetValue(exePath)?.ToString() ?? "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Numbers the logs from 1 in argument order, so event1 and event2 become rows 1 and 2, and
        /// a null log is written as empty. Each non-empty log is wrapped in an Exception, marks
        /// BugUtil.existErrorFile, raises a bug report tagged "log" and has its formatted text
        /// appended to sb.
        /// </summary>
        static void ShowCrashReport(StringBuilder sb, params string[] logs)
        {
            var i = 0;
            foreach (var log in logs)
            {
                var row = $"系统日志{++i}=" + (log ?? "");
                sb.Append(row).AppendLine();
                if (!string.IsNullOrEmpty(log))
                {
                    var exception = new Exception(log);
                    if (!BugUtil.existErrorFile) BugUtil.existErrorFile = true;

                    BugUtil.ShowBugReport(bugReportPath, appName, appVer, runTimeRangeStr, exception, null, "log");
                    sb.AppendLine(ExceptionUtil.Format(exception));
                }
            }
        }

        // 运行boom
        static void RunCrashServer(string fileName)
        {
            // If the helper executable is absent, no helper runs and nothing is reported.
            if (!FileUtil.IsFileExist(fileName))
            {
                return;
            }

            // The task waits for the helper to exit and then removes it from the list that
            // KillAllCrashProcess uses; errors are swallowed.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = fileName,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    // The helper receives the launcher's process id in the opener environment
                    // variable.
                    startInfo.Environment?.Add("opener",
                        Process.GetCurrentProcess().Id.ToString() ?? "");
                    string versionDesc = "";
                    // Built from the current directory, which Main set to the base directory if
                    // that step succeeded.
                    string vzDhSdk =
                        Path.Combine(Directory.GetCurrentDirectory(), "app",
                            "bin", "VZDirectorSdk.dll");
                    if (FileUtil.IsFileExist(vzDhSdk))
                    {
                        var v = FileVersionInfo.GetVersionInfo(vzDhSdk);
                        if (v != null)
                        {
                            versionDesc = v.FileDescription;
                        }
                    }

                    // The SDK DLL's file description is the helper's only argument; it is empty
                    // when the DLL is missing.
                    startInfo.Arguments = versionDesc;
                    var p = Process.Start(startInfo);
                    nortarixCrashProcessList.Add(p);
                    p?.WaitForExit();
                    if (p != null && nortarixCrashProcessList.Contains(p))
                    {
                        nortarixCrashProcessList.Remove(p);
                    }

                    p = null;
                }
                catch
                {
                }
            });
        }
        
        /// <summary>
        /// Switches the current directory to the DLL folder, then loads and frees each .dll with
        /// LoadLibrary and records its error code (0 on success). If any load failed, every entry
        /// is reported in one bug report. The finally block restores originPath even when a step
        /// throws.
        /// </summary>
        static void CheckDeps(string dllDirectoryPath, string originPath)
        {
            try
            {
                Directory.SetCurrentDirectory(dllDirectoryPath);
                var files = FileUtil.SearchFilesByExts(dllDirectoryPath, new[]{ ".dll" });
                var dic = new Dictionary<string, uint>();
                if (files != null)
                {
                    var hasFailLoad = false;
                    foreach (var file in files)
                    {
                        // Files whose path contains "_x86" after its first character, such as
                        // C:\app\foo_x86.dll, are not test-loaded.
                        if (file.IndexOf("_x86") <= 0)
                        {
                            uint errorCode = 0;
                            if (WindowsApi.LoadLibrary(file, ref errorCode))
                            {
                                errorCode = 0;
                                WindowsApi.FreeLibrary(file);
                            }
                            else
                            {
                                if (!hasFailLoad)
                                {
                                    hasFailLoad = true;
                                } 
                            }
                            dic.Add(file, errorCode);
                        }
                    }

                    if (hasFailLoad)
                    {
                        var logSb = new StringBuilder();
                        logSb.AppendLine();
                        foreach (var item in dic)
                        {
                            logSb.Append("dll路径：").Append(item.Key).Append("，")
                                .Append("ErrorCode：")
                                .Append(item.Value)
                                .AppendLine();
                        }
                        BugUtil.ShowBugReport(bugReportPath, appName, appVer, "", new Exception(logSb.ToString()), null, "log");
                    }
                }
            }
            finally
            {
                try
                {
                    Directory.SetCurrentDirectory(originPath);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("set work directory error" + e.Message);
                }
            }
        }
        /// <summary>
        /// Handles only names starting with VZUtils, LibWinForm or Utils.UI. The display name is
        /// cut at its first comma, so "VZUtils, Version=..." maps to app\VZUtils.dll under the base
        /// directory; a missing file or any other name returns null.
        /// </summary>
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("VZUtils") || args.Name.StartsWith("LibWinForm") ||
                args.Name.StartsWith("Utils.UI"))
            {
                var subName = args.Name.Split(new char[] { ',' }, 2)[0] + ".dll";
                var fullPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "app",
                    subName);
                if (!File.Exists(fullPath))
                {
                    return null;
                }

                return Assembly.LoadFile(fullPath);
            }

            return null;
        }
    }

    /// <summary>
    /// The shape of each JSON line read from the child's output: type selects the handling, and
    /// data holds named values read with TryGetValue.
    /// </summary>
    public class OutputConsoleData
    {
        public string type { get; set; }
        public Dictionary<string, object> data { get; set; }
    }
}
