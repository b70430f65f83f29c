using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BugReport.Tests
{
    /// <summary>BugReport.exe against the local upload server (stubs/CrashReportServer).</summary>
    public class BugReportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "bugreport-" + Guid.NewGuid().ToString("N"));
        readonly string store;
        readonly Process server;
        readonly int port;

        public BugReportTests()
        {
            store = Path.Combine(dir, "store");
            Directory.CreateDirectory(dir);
            // The port of this test exe's own App.config, which the in-process window reads.
            port = new Uri(System.Configuration.ConfigurationManager.AppSettings["UploadUrl"]).Port;
            server = Process.Start(new ProcessStartInfo(Exe("CrashReportServer.exe"), port + " \"" + store + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            // BugReport.exe with its .config pointing the upload at the local server.
            foreach (var f in new[] { "BugReport.exe", "VZUtils.dll" })
                File.Copy(Exe(f), Path.Combine(dir, f));
            File.WriteAllText(Path.Combine(dir, "BugReport.exe.config"), "<configuration><appSettings><add key=\"UploadUrl\" value=\"" + Url + "\"/></appSettings></configuration>");
        }

        string Url => "http://127.0.0.1:" + port + "/live/uploaderrinfo";

        static string Exe(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);

        int RunBugReport(params string[] args)
        {
            var p = Process.Start(new ProcessStartInfo(Path.Combine(dir, "BugReport.exe"), string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false });
            Assert.True(p.WaitForExit(60000));
            return (sbyte)p.ExitCode;
        }

        [Fact]
        public void SilentUploadStoresFileWithSignedQueryAndDeletesIt()
        {
            var log = Path.Combine(dir, "crash.txt");
            File.WriteAllText(log, "stack trace");
            Assert.Equal(0, RunBugReport("2", log, "uid42", "true", "dev1", "1", "1.2.3"));
            Assert.Equal("stack trace", File.ReadAllText(Path.Combine(store, "crash.txt")));
            var query = File.ReadAllText(Path.Combine(store, "crash.txt.query"));
            Assert.Matches("sign=[0-9A-F]{32}&datafrom=2&deviceid=dev1&logtype=breakerror&deviceType=3&platform=pclcps_nortarix&timestamp=\\d+&uid=uid42&versionCode=1.2.3", query);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void FailedReplyKeepsFileAndBadArgumentsGiveMinusOne()
        {
            var empty = Path.Combine(dir, "empty.txt");
            File.WriteAllText(empty, "");
            Assert.Equal(-1, RunBugReport("2", empty, "u", "true"));
            Assert.True(File.Exists(empty));
            Assert.Equal(-1, RunBugReport("7", empty));
            Assert.Equal(-1, RunBugReport("2", Path.Combine(dir, "missing.txt")));
        }

        [Fact]
        public void WindowUploadsOnLoadAndShowsTheFailure()
        {
            var log = Path.Combine(dir, "report.log");
            File.WriteAllText(log, "event log text");
            using (var form = new Form1(2, log, "u", "d", "othererror"))
            {
                form.Show();
                Application.DoEvents();
                Assert.Equal("", Field<Label>(form, "err").Text);
                Assert.Equal("event log text", Field<Label>(form, "bugBox").Text);
            }
            Assert.True(File.Exists(Path.Combine(store, "report.log")));
            server.Kill();
            server.WaitForExit();
            using (var form = new Form1(2, log, "u", "d", "othererror"))
            {
                form.Show();
                Application.DoEvents();
                Assert.NotEqual("", Field<Label>(form, "err").Text);
            }
        }

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

        public void Dispose()
        {
            try { server.Kill(); } catch { }
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
