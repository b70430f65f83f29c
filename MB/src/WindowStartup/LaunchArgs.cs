/*
 * Defines the command-line options for the window startup process, parsed through
 * CommandLineParser Option attributes. It also provides helpers that report back to a receiving
 * window. Reports are JsonResult objects serialized to JSON and sent with SendCopyDataStruct to
 * recvHandle. Type 99 marks errors and type 98 marks informational text. Every sender returns
 * silently when recvHandle is zero or negative.
 */
using CommandLine;
using System.Diagnostics;
using VZUtils;

namespace WindowStartup
{
    public class LaunchArgs
    {
        [Option('i', "id", Required = true, HelpText = "id,ex:99")]
        public string id { get; set; }

        [Option('u', "url", Required = true, HelpText = "address")]
        public string url { get; set; }

        [Option('o', "open", Required = true, HelpText = "The Owner window handle")]
        public long opendHandle { get; set; }

        [Option('r', "recv", Required = true, HelpText = "The recvive window handle")]
        public long recvHandle { get; set; }

        [Option('p', "proxy", Required = false, HelpText = "ProxySetting file path")]
        public string proxyFile { get; set; }

        [Option('n', "userId", Required = false, HelpText = "Userid")]
        public string userId { get; set; }

        [Option('g', "page", Required = false, HelpText = "Navigate to page")]
        public string page { get; set; }

        /// <summary>
        /// Defaults to 0 when the option is absent, which the help text labels modal.
        /// </summary>
        [Option('m', "modal", Required = false, HelpText = "modal:0  non modal:1")]
        public int modal { get; set; }

        [Option('z', "icon", Required = false, HelpText = "ico path")]
        public string icoPath { get; set; }

        [Option('a', "runtime", Required = false, HelpText = "DOTNET_RUNTIME_PATH")]
        public string runtimePath { get; set; }

        public override string ToString()
        {
            // Used as context in exception reports. It includes only id, url, both handles and
            // proxyFile, writing "null" when no proxy file was given.
            return $"id:{id},url:{url},openHandle:{opendHandle},recvHandle:{recvHandle},proxyFile:{proxyFile??"null"}";
        }

        internal void SendExcpetion(Exception exception)
        {
            Trace.WriteLine("WindowStartup ex:" + exception?.ToString());
            // The trace line is written even when SendExceptionToRecv sends nothing because of a
            // null exception or a non-positive handle.
            this.SendExceptionToRecv(exception);
        }
    }

    public static class LaunchArgsExt
    {
        public static void SendToRecv(this LaunchArgs a, JsonResult r)
        {
            if (r == null || a == null || a.recvHandle <= 0) return;
            var json = r.ObjectToJson();
            WindowsApi.SendCopyDataStruct((IntPtr)a.recvHandle, json);
        }

        public static void SendExceptionToRecv(this LaunchArgs a, Exception ex)
        {
            if (a == null || ex == null || a.recvHandle <= 0) return;
            // Any failure while building or sending the report is swallowed, so reporting never
            // throws to the caller.
            try
            {
                JsonResult r = new JsonResult();
                r.type = 99;
                // For example, message "Timeout" with id 99 gives
                // "Timeout[id:99,url:...,openHandle:...,recvHandle:...,proxyFile:null]".
                r.content = ex.Message + "[" + a.ToString() + "]";
                a.SendToRecv(r);
            }
            catch
            { }
        }

        public static void SendInfoMessageToRecv(this LaunchArgs a, string text)
        {
            if (a == null || string.IsNullOrEmpty(text) || a.recvHandle <= 0) return;
            try
            {
                JsonResult r = new JsonResult();
                r.type = 98;
                r.content = text;
                a.SendToRecv(r);
            }
            catch
            { }
        }
    }

    public class JsonResult
    {
        public int type { get; set; }
        public string content { get; set; }
    }

    public static class StartupErrorTypeExt
    {
        public static System.Windows.Forms.DialogResult ConvDialogResult(this StartupErrorType type, LaunchArgs args)
        {
            // args is not used; only OK maps to OK, and every other value becomes Cancel.
            if (type == StartupErrorType.OK) return System.Windows.Forms.DialogResult.OK;
            else return System.Windows.Forms.DialogResult.Cancel;
        }

        public static string CreateErrResult(this StartupErrorType type)
        {
            // GetCommandLineArgs includes the program path as its first element, so a result reads
            // like "description,args:app.exe,-i,99".
            var st = string.Join(",", Environment.GetCommandLineArgs());
            var cont = type.GetEnumDescription();
            JsonResult r = new JsonResult() { type = 99, content = cont + ",args:" + st };
            // Returns the JSON text instead of sending it.
            return  r.ObjectToJson();
        }
    }
}
