using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using NortaRix.WinForm;
using Xunit;

namespace nortarix.Tests
{
    /// <summary>
    /// nortarix.exe's Main in this process (its window, its single instance, its exception hook, its
    /// exit), and the laid-out nortarix.exe started by the launcher. One class, so the two never run
    /// at once on the test's display.
    /// </summary>
    public class ApplicationStartTests
    {
        [Fact]
        public void MainShowsWindowRefusesSecondInstanceRoutesExceptionsAndReturnsWhenWindowCloses()
        {
            var appData = Path.Combine(Path.GetTempPath(), "nortarix-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            ApplicationExceptionEventArgs routed = null;
            WinFormApplicationContext.ExceptionHandler += (s, e) => routed = e;

            var ui = new Thread(() => NortaRix.Program.Main());
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            var window = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible));
            Assert.NotNull(window);

            // The mutex is held: a second start is refused.
            Assert.False(new NortaRix.NortaRixApplicationContext().Initialization());

            // An exception in a window's event, on the UI thread.
            bool thrown = false;
            window.BeginInvoke(new Action(() =>
            {
                window.Paint += (s, e) =>
                {
                    if (thrown) return;
                    thrown = true;
                    throw new InvalidOperationException("boom");
                };
                window.Invalidate();
            }));
            Assert.NotNull(WaitFor(() => routed));
            Assert.Equal(NortaRix.Core.ApplicationExceptionSourceType.Thread, routed.SourceType);
            Assert.Equal("boom", routed.Exception.Message);

            window.BeginInvoke(new Action(window.Close));
            Assert.True(ui.Join(30000), "Main did not return after the main window closed");
        }

        [Fact]
        public void StartedByTheLauncherItRunsUntilItsWindowClosesThenTheLauncherEnds()
        {
            // A copy of the layout under out/ (Startup.exe beside app/), its application-data
            // folders in a temp folder, and BugReport pointed at a local port nothing listens on.
            var dir = Path.Combine(Path.GetTempPath(), "nortarix-launcher-" + Guid.NewGuid().ToString("N"));
            var layout = Path.Combine(dir, "layout");
            var outDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "out"));
            foreach (var f in Directory.GetFiles(outDir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(layout, f.Substring(outDir.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(f, target);
            }
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            File.WriteAllText(Path.Combine(layout, "app", "BugReport.exe.config"), "<configuration><appSettings><add key=\"UploadUrl\" value=\"http://127.0.0.1:" + port + "/live/uploaderrinfo\"/></appSettings></configuration>");

            var config = Path.Combine(dir, "config");
            var si = new ProcessStartInfo("mono", "\"" + Path.Combine(layout, "Startup.exe") + "\"") { UseShellExecute = false, WorkingDirectory = dir };
            si.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            si.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "local");
            var launcher = Process.Start(si);

            // The launcher runs app/nortarix.exe with its own process id in daemonPID; nortarix.exe's
            // main window shows, and closing it as a window manager does ends it, then the launcher.
            var child = Path.Combine(layout, "app", "nortarix.exe");
            string childEnv = null;
            int closed = 0;
            for (int i = 0; i < 600 && closed == 0 && !launcher.HasExited; i++)
            {
                Thread.Sleep(100);
                childEnv = childEnv ?? Directory.GetDirectories("/proc").Where(d => Read(d, "cmdline").Contains(child)).Select(d => Read(d, "environ")).FirstOrDefault();
                if (childEnv != null)
                    closed = X11Windows.CloseAll();
            }
            Assert.True(closed > 0, "no window of nortarix.exe showed");
            Assert.Contains("\0daemonPID=" + launcher.Id + "\0", "\0" + childEnv);
            Assert.True(launcher.WaitForExit(120000), "the launcher did not end after nortarix.exe's window closed");
            Directory.Delete(dir, true);
        }

        static string Read(string procDir, string name)
        {
            try { return File.ReadAllText(Path.Combine(procDir, name)); }
            catch (Exception) { return ""; }
        }

        static T WaitFor<T>(Func<T> get) where T : class
        {
            for (int i = 0; i < 300; i++)
            {
                var value = get();
                if (value != null)
                    return value;
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
