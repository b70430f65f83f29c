using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NortaRix.WebView.RPC;
using Xunit;

namespace NortaRix.WebView.WV2.Process.Tests
{
    /// <summary>
    /// The browser host process started as the main program starts it, with the test playing the main program: a
    /// WV2RPCServer serving an IBrowserEvent.
    /// </summary>
    public class HostProcessTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "wv2host-" + Guid.NewGuid().ToString("N"));
        readonly string pipe = "wv2test" + Guid.NewGuid().ToString("N");
        System.Diagnostics.Process host, parent;
        WV2RPCServer server;

        sealed class MainProgram : IBrowserEvent
        {
            public CreateBrowserData Data;
            public readonly BlockingCollection<Tuple<string, string>> Events = new BlockingCollection<Tuple<string, string>>();

            public Task<CreateBrowserData> GetCreateData() => Task.FromResult(Data);

            public Task<string> OnBrowserEvent(string eventName, string args)
            {
                Events.Add(Tuple.Create(eventName, args));
                return Task.FromResult(eventName == "OnInitScripts" ? "window.initScriptRan = true;" : "");
            }

            /// <summary>The next event of that name within 30 s; the events before it are passed over.</summary>
            public string Next(string name)
            {
                var end = DateTime.Now.AddSeconds(30);
                while (Events.TryTake(out var e, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
                {
                    if (e.Item1 == name) return e.Item2;
                }
                throw new TimeoutException(name);
            }
        }

        static HostProcessTests()
        {
            // The runner's exit watchdog starts the first timer of the process while Mono shuts down, and Mono
            // asserts when it aborts a thread inside the timer scheduler's static constructor: start it now.
            new Timer(_ => { }).Dispose();
        }

        public HostProcessTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            server?.Stop();
            foreach (var p in new[] { host, parent })
            {
                try { if (p != null && !p.HasExited) p.Kill(); } catch { }
                p?.WaitForExit(5000);
                p?.Dispose();
            }
            try { Directory.Delete(dir, true); } catch { }
            // The pipe servers' sockets that the pipe loops leave behind.
            foreach (var socket in Directory.GetFiles(Path.GetTempPath(), "CoreFxPipe_" + pipe + "*"))
            {
                try { File.Delete(socket); } catch { }
            }
        }

        static async Task<T> Poll<T>(Func<Task<T>> get, T expected)
        {
            var value = await get();
            for (int i = 0; i < 50 && !Equals(value, expected); i++)
            {
                await Task.Delay(100);
                value = await get();
            }
            return value;
        }

        static System.Diagnostics.Process Sleeper() => System.Diagnostics.Process.Start(new ProcessStartInfo("sleep", "120") { UseShellExecute = false });

        /// <summary>Starts the host as the main program does, with the parent pid when one is given.</summary>
        MainProgram StartHost(string url, bool initScript, int? parentPid)
        {
            var main = new MainProgram { Data = new CreateBrowserData { uri = url, existInitScript = initScript, color = unchecked((int)0xFF102030) } };
            server = new WV2RPCServer(pipe, main);
            server.Start();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NortaRix.WebView.WV2.Process.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {pipe} \"{dir}\" \"{Path.Combine(dir, "appdata")}\" 0 {parentPid}") { UseShellExecute = false };
            // The host's log (under the application data folder) goes into the test's folder.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            host = System.Diagnostics.Process.Start(start);
            return main;
        }

        string Page()
        {
            var page = Path.Combine(dir, "page.html");
            File.WriteAllText(page, "<html><head><title>Host page</title></head><body>hello</body></html>");
            return new Uri(page).AbsoluteUri;
        }

        [Fact]
        public async Task HostHandsShakeLoadsTheUrlObeysOperationsAndExitsWithItsParent()
        {
            var url = Page();
            parent = Sleeper();
            var main = StartHost(url, true, parent.Id);

            Assert.True(long.Parse(main.Next("OnCreated")) != 0);
            main.Next("OnInitScripts");
            Assert.Equal(url, main.Next("OnLoadStart"));
            Assert.Equal(url, main.Next("OnLoadEnd"));

            var oper = await server.GetProxy();
            Assert.NotNull(oper);
            // Hidden until the page has loaded, the form is now shown when the main program asks.
            oper.SetValue("Visible", true);
            Assert.Equal(true, await Poll(() => oper.GetValue("Visible"), (object)true));
            await oper.ExecMethod("SetJsResult", new object[] { "answer", 42 });
            Assert.Equal(42L, await oper.ExecMethod("GetJsResult", new object[] { "answer" }));
            // The init script from the main program ran in the page, and the page's message comes back.
            Assert.True(await oper.RunJS("window.chrome.webview.postMessage({ Key: 'page', Value: 'ready' }); window.initScriptRan === true"));
            Assert.Equal("{\"Key\":\"page\",\"Content\":\"ready\"}", main.Next("OnPostMessage"));
            var png = Convert.FromBase64String(await oper.CapturePreview());
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4).ToArray());

            parent.Kill();
            Assert.True(host.WaitForExit(20000));
        }

        [Fact]
        public async Task ExitWatchMainProcessReplacesTheEarlierWatch()
        {
            var url = Page();
            var main = StartHost(url, false, null);
            Assert.Equal(url, main.Next("OnLoadEnd"));
            var oper = await server.GetProxy();
            parent = Sleeper();
            var second = Sleeper();
            try
            {
                Assert.Equal(false, await oper.ExecMethod("ExitWatchMainProcess", new object[] { "not a pid" }));
                Assert.Equal(true, await oper.ExecMethod("ExitWatchMainProcess", new object[] { parent.Id.ToString() }));
                Assert.Equal(true, await oper.ExecMethod("ExitWatchMainProcess", new object[] { second.Id.ToString() }));
                // Only the latest watch ends the host.
                parent.Kill();
                Assert.False(host.WaitForExit(3000));
                second.Kill();
                Assert.True(host.WaitForExit(20000));
            }
            finally
            {
                if (!second.HasExited) second.Kill();
                second.Dispose();
            }
        }
    }
}
