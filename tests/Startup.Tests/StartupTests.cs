/*
 * Runs the launcher end to end. Each test copies the built output into a temp layout with a test
 * child in place of the app, then starts the launcher under mono with config and data folders
 * redirected by environment variables. The child follows a script file for each start and appends
 * one record line per start, which Runs splits into arguments, working folder and parent process
 * id. Upload tests also start a local upload server, point BugReport's config at it and poll its
 * store for .query files. Two tests instead drive the launcher's forms in this process with a
 * WinForms timer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NortaRix;
using Xunit;

namespace Startup.Tests
{
    /// <summary>
    /// The launcher run from a laid-out folder (a copy of out/: Startup.exe beside app/), with the
    /// tests' own child as app/nortarix.exe, its application-data folders in a temp folder and
    /// BugReport.exe pointed at the local upload server (stubs/CrashReportServer).
    /// </summary>
    public class StartupTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder per test, removed in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "startup-" + Guid.NewGuid().ToString("N"));
        readonly string layout, app, config, local, store, record;
        /// <summary>
        /// Set only by StartServer, and killed in Dispose if it was started.
        /// </summary>
        Process server;

        public StartupTests()
        {
            // The space in the folder name checks that paths with spaces reach the launcher and
            // child intact.
            layout = Path.Combine(dir, "launcher dir");
            app = Path.Combine(layout, "app");
            config = Path.Combine(dir, "config");
            local = Path.Combine(dir, "local");
            store = Path.Combine(dir, "store");
            record = Path.Combine(dir, "record");
            Directory.CreateDirectory(app);
            // out sits five levels above the test's bin folder.
            var outDir = Path.Combine(Bin, "..", "..", "..", "..", "..", "out");
            foreach (var f in Directory.GetFiles(outDir))
                File.Copy(f, Path.Combine(layout, Path.GetFileName(f)));
            // Only these four come from out/app. With the child, they are all the launched app
            // folder holds.
            foreach (var f in new[] { "VZUtils.dll", "LibWinForm.dll", "Newtonsoft.Json.dll", "BugReport.exe" })
                File.Copy(Path.Combine(outDir, "app", f), Path.Combine(app, f));
            File.Copy(Path.Combine(Bin, "StartupChild.exe"), Path.Combine(app, "nortarix.exe"));
        }

        static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Starts the upload server on a free port and points app/BugReport.exe.config at it.</summary>
        void StartServer()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // ReadLine blocks until the server prints its first line, which is taken as the sign
            // that it is listening.
            server = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "CrashReportServer.exe"), port + " \"" + store + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            // A port picked at run time means the config must be written after the server starts.
            File.WriteAllText(Path.Combine(app, "BugReport.exe.config"), "<configuration><appSettings><add key=\"UploadUrl\" value=\"http://127.0.0.1:" + port + "/live/uploaderrinfo\"/></appSettings></configuration>");
        }

        /// <summary>Runs the laid-out Startup.exe to its end; returns its process id.</summary>
        int RunLauncher(params string[] args)
        {
            // Each argument is quoted, so "my video.mp4" arrives as one argument.
            var si = new ProcessStartInfo("mono", "\"" + Path.Combine(layout, "Startup.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false, WorkingDirectory = dir };
            // The launcher's config and data folders go to temp folders, so crash and log files
            // can be planted and checked there.
            si.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            si.EnvironmentVariables["XDG_DATA_HOME"] = local;
            // Tells the child where to append its record line and where its script files are,
            // record.0, record.1 and so on.
            si.EnvironmentVariables["STARTUP_CHILD_RECORD"] = record;
            var p = Process.Start(si);
            Assert.True(p.WaitForExit(120000), "launcher did not end");
            // The id stays readable after exit. It is compared with the parent id the child
            // recorded.
            return p.Id;
        }

        /// <summary>The child's script for its run'th start.</summary>
        void Script(int run, params string[] lines) => File.WriteAllLines(record + "." + run, lines);

        /// <summary>
        /// One line per child start. Field 0 holds the tab-joined arguments, field 1 the working
        /// folder and field 2 the parent pid.
        /// </summary>
        string[][] Runs() => File.ReadAllLines(record).Select(l => l.Split('|')).ToArray();

        string Config(string relative) => Path.Combine(config, relative);

        /// <summary>Waits until the server holds every named upload (BugReport runs detached).</summary>
        void WaitForUploads(params string[] names)
        {
            var until = DateTime.Now.AddSeconds(90);
            // Polls every 250 ms for up to 90 seconds, since BugReport runs detached and finishes
            // after the launcher.
            while (DateTime.Now < until && !names.All(n => File.Exists(Path.Combine(store, n + ".query"))))
                Thread.Sleep(250);
            // Comparing the sets makes the failure message show which uploads arrived.
            Assert.Equal(names.OrderBy(n => n), names.Where(n => File.Exists(Path.Combine(store, n + ".query"))).OrderBy(n => n));
        }

        string Query(string name) => File.ReadAllText(Path.Combine(store, name + ".query"));

        [Fact]
        public void WithoutVZUtilsItShowsItsMessageAndStops()
        {
            // In this process the launcher's base folder has no app/VZUtils.dll.
            string shown = null;
            // A WinForms timer ticks in this thread's message loop, which keeps running while Main
            // shows its modal box.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Error");
                if (box != null)
                {
                    timer.Stop();
                    // Mono's message box paints its text, which it keeps in a field of the form.
                    shown = string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                    box.Close();
                }
            };
            timer.Start();
            // Main is private and static, so it is found and invoked by reflection. It runs in
            // this process, whose base folder lacks app/VZUtils.dll.
            var main = typeof(FrmSelectVersion).Assembly.GetType("Startup.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            main.Invoke(null, new object[] { new string[0] });
            timer.Dispose();
            Assert.NotNull(shown);
            // The message must name the full path it looked for.
            Assert.Contains(Path.Combine(Bin, "app", "VZUtils.dll"), shown);
        }

        /// <summary>
        /// Collects a control's text and that of all its descendants, depth first.
        /// </summary>
        static string AllText(Control c) => c.Text + string.Concat(c.Controls.Cast<Control>().Select(AllText));

        [Fact]
        public void StartsTheChildWithItsArgumentsInAppWithDaemonPid()
        {
            var pid = RunLauncher("-i", "my video.mp4");
            // Exactly one start, since the child's script asks for no restart.
            var run = Assert.Single(Runs());
            Assert.Equal(new[] { "-i", "my video.mp4" }, run[0].Split('\t'));
            Assert.Equal(Path.GetFullPath(app), Path.GetFullPath(run[1]));
            // The child's parent is the launcher itself, not some process it started.
            Assert.Equal(pid.ToString(), run[2]);
        }

        [Fact]
        public void ChildMessagesSetUidIndexAndRestartWithTheCommandLine()
        {
            StartServer();
            // A run-0 script with the user id, the application index and a restart whose
            // commandLine is itself escaped JSON.
            Script(0,
                "starting",
                "{\"type\":\"user\",\"data\":{\"uid\":\"u77\"}}",
                "{\"type\":\"applicationIndex\",\"data\":{\"index\":2}}",
                "{\"type\":\"restart\",\"data\":{\"commandLine\":\"{\\\"FileName\\\":\\\"next.mp4\\\",\\\"AspectRatio\\\":1,\\\"custom\\\":true}\"}}");
            // The second run leaves an error log, which goes to BugReport with the uid.
            Script(1, "file 10 " + Config("nortarix/error/err.txt"));
            RunLauncher("first");
            var runs = Runs();
            Assert.Equal(2, runs.Length);
            Assert.Equal("first", runs[0][0]);
            // The restart's JSON becomes command-line flags in this order: FileName as --input,
            // custom as --custom and the AspectRatio value as --aspect _9_16.
            Assert.Equal(new[] { "--aspect", "_9_16", "--custom", "--input", "next.mp4" }, runs[1][0].Split('\t'));
            WaitForUploads("err.txt");
            // The uid from the first run's message reaches the query sent with the second run's
            // error log.
            Assert.Contains("&uid=u77&", Query("err.txt"));
        }

        [Fact]
        public void AfterExitDumpsAndLogsGoToBugReportAndOldStreamLogsAreDeleted()
        {
            StartServer();
            // The old log's write time is set to eight days back. The launcher deletes it and
            // keeps the new one.
            var oldLog = Config("vzan/nortarix/streamlog/old.txt");
            var newLog = Config("vzan/nortarix/streamlog/new.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(oldLog));
            File.WriteAllText(oldLog, "old");
            File.WriteAllText(newLog, "new");
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-8));
            // The report check below expects this folder's graphics config for the script's index
            // 2.
            Directory.CreateDirectory(Config("nortarix/data_3"));
            File.WriteAllText(Config("nortarix/data_3/graphics_engine.cfg"), "engine=dx11");
            // Each file line plants a file of the given size before the child exits. The sizes
            // decide which files are uploaded, split or skipped, as the waits and checks below
            // expect.
            Script(0,
                "{\"type\":\"applicationIndex\",\"data\":{\"index\":2}}",
                "file 100000 " + Config("nortarix/crash/small.dmp"),
                "file 900000 " + Config("nortarix/crash/big.dmp"),
                "file 11000000 " + Config("nortarix/crash2/huge.dmp"),
                "file 60000000 " + Config("nortarix/crash2/giant.dmp"),
                "file 10 " + Config("nortarix/error/err.txt"),
                "file 10 " + Config("nortarix/error/SdkReport.txt"),
                "file 10 " + Config("nortarix/debug/dbg.txt"),
                "file 10 " + Config("nortarix/feature/feat.txt"),
                "file 2 " + Config("nortarix/memory/tiny.txt"),
                "file 1000 " + Path.Combine(local, "VirLive/Saved/Crashes/crash1/ue.log"));
            RunLauncher();
            // huge.dmp arrives in two parts and ue.log arrives as crash1.txt, named after its
            // crash folder. small.dmp, giant.dmp and tiny.txt are not expected.
            WaitForUploads("big.dmp", "huge.part1_of_2.dmp", "huge.part2_of_2.dmp", "err.txt", "SdkReport.txt", "dbg.txt", "feat.txt", "crash1.txt");
            // The dump's query carries the logtype, and the crash log's query at the next step
            // carries datafrom.
            Assert.Contains("logtype=breakerror", Query("big.dmp"));
            Assert.Contains("datafrom=5", Query("crash1.txt"));
            // The first part is exactly 8 MiB (8388608 bytes), which leaves 2611392 of the
            // 11000000 for part 2.
            Assert.Equal(8 * 1024 * 1024, new FileInfo(Path.Combine(store, "huge.part1_of_2.dmp")).Length);
            // The dump report carries the graphics config of the data folder of index 2.
            var report = Directory.GetFiles(store, "*_nortarix_dmp.txt").Single();
            Assert.Contains("engine=dx11", File.ReadAllText(report));
            // Gives any further uploads time to arrive before their absence is checked.
            Thread.Sleep(3000);
            Assert.False(File.Exists(Path.Combine(store, "small.dmp.query")));
            Assert.False(File.Exists(Path.Combine(store, "giant.dmp.query")));
            Assert.False(File.Exists(Path.Combine(store, "tiny.txt.query")));
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(newLog));
        }

        [Fact]
        public void EditionPickerShowsBothChoicesAndReturnsTheClickedOne()
        {
            // Each case clicks one control: the pNormal panel should yield Normal, and label2
            // should yield ECommerce.
            foreach (var (panel, expected) in new[] { ("pNormal", VersionSelectType.Normal), ("label2", VersionSelectType.ECommerce) })
            {
                string[] texts = null;
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    // The timer keeps polling until the dialog is open and visible.
                    var form = Application.OpenForms.OfType<FrmSelectVersion>().FirstOrDefault();
                    if (form == null || !form.Visible)
                        return;
                    timer.Stop();
                    // Only visible panels are kept, in the order pEcommerce then pNormal, so two
                    // texts mean both choices are shown.
                    texts = new[] { "pEcommerce", "pNormal" }.Select(n => Field<Panel>(form, n)).Where(p => p.Visible).Select(AllText).ToArray();
                    // OnClick is protected, so it is invoked by reflection to raise the click the
                    // form handles.
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Field<Control>(form, panel), new object[] { EventArgs.Empty });
                };
                timer.Start();
                // ShowDialog runs a modal loop, and the timer's ticks run inside it.
                var result = FrmSelectVersion.ShowDialog(out var vs);
                timer.Dispose();
                Assert.Equal(2, texts.Length);
                Assert.Contains("电商版", texts[0]);
                Assert.Contains("专业版", texts[1]);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(expected, vs.VersionSelectType);
            }
        }

        /// <summary>
        /// Reads a private instance field by name, such as the form's designer controls.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        public void Dispose()
        {
            // Cleanup ignores errors: the server may never have started, or a process may still
            // hold a file.
            try { server?.Kill(); } catch { }
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
