/*
 * Entry point that checks the command line and then uploads a crash log, either through Form1 or
 * silently. The arguments are: [0] a source key that must exist in Utils.dataFromAppNameDict, [1]
 * an existing log path, [2] a uid or "null", [3] "true" to delete the log after a silent upload,
 * [4] a device id, [5] a log type code and [6] a version override. Logs with a hidden extension
 * are uploaded without a window, guarded by a named mutex per file name. Any other log opens the
 * window. The return value is 0 on success and -1 on bad arguments or a failed silent upload.
 */
using NortaRix;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace BugReport
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int dataFromAppNameDictKey = 2;
            string uid = "";
            string logPath = "";
            string deviceId = "";
            string logType = "";
            string logTypeKey = "";
            Mutex thelock = null;
            // When args[2] is missing or equals "null" in any letter case, only keys 2 and 3 read
            // the uid from the user config. Other keys send an empty uid.
            if (args.Length >= 2 && int.TryParse(args[0], out dataFromAppNameDictKey) && Utils.dataFromAppNameDict.ContainsKey(dataFromAppNameDictKey) && File.Exists(args[1]))
            {
                logPath = args[1];
                if (args.Length >= 3 && args[2].ToLower() != "null")
                {
                    uid = args[2];
                }
                else if (dataFromAppNameDictKey == 2 || dataFromAppNameDictKey == 3)
                {
                    uid = Utils.GetUID();
                }
            }
            else
            {
                // No window exists yet, so returning -1 is what ends the process.
                Application.Exit();
                return -1;
            }
            if (args.Length >= 5)
            {
                deviceId = args[4];
            }
            if (args.Length >= 6)
            {
                logType = args[5];
            }
            // "1" maps to breakerror and "2" to streamerror. Anything else, including a missing
            // argument, maps to othererror.
            switch (logType)
            {
                case "1":
                    logTypeKey = "breakerror";
                    break;
                case "2":
                    logTypeKey = "streamerror";
                    break;
                default:
                    logTypeKey = "othererror";
                    break;
            }
            if (args.Length >= 7)
            {
                // Setting Utils.Version makes ReadVersion return this value instead of looking in
                // the registry.
                Utils.Version = args[6];
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The window path returns 0 once the window closes, whatever the upload's outcome.
            if (!Utils.IsHidden(logPath))
            {
                Application.Run(new Form1(dataFromAppNameDictKey, logPath, uid, deviceId, logTypeKey));
                return 0;
            }
            else
            {
                // The lock uses only the file name, so logs with the same name in different
                // folders share one lock.
                string lockName = "BugReport_" + Path.GetFileName(logPath);
                try
                {
                    // An existing mutex of this name means another upload of the same file name is
                    // running. The throw lands in the catch below and the method returns -1.
                    bool isLock = Mutex.TryOpenExisting(lockName, out Mutex existingLock);
                    if (isLock)
                    {
                        throw new Exception("已有相同日志上传任务在进行中，请稍后再试");
                    }
                    thelock = new Mutex(true, lockName);
                    Utils.UploadFile(logPath, dataFromAppNameDictKey, uid, deviceId, logTypeKey);
                    // The log is deleted only after a successful upload. Deletion errors are
                    // ignored and 0 is still returned.
                    if (args.Length >= 4 && args[3]?.ToLower() == "true")
                    {
                        try
                        {
                            File.Delete(logPath);
                        }
                        catch { }
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    return -1;
                }
                finally
                {
                    // The mutex is released and closed only if it was created. Errors while
                    // releasing are swallowed so they cannot change the return value.
                    try
                    {
                        if (thelock != null)
                        {
                            thelock.ReleaseMutex();
                            thelock.Close();
                        }
                        thelock = null;
                    }
                    catch { }
                }
            }
        }
    }
}
