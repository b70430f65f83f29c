/*
 * Runs MB.exe's entry point in this process against pages served from a loopback HTTP listener,
 * then checks each dialog's URL, caption, client size and exit code, and the reports its pages
 * send. Page stores content in the shared pages dictionary, which the server thread reads under
 * the same lock. Run calls Main on an STA thread and hooks Application.Idle to reach the dialog
 * once no loading form is open. A Reports trace listener collects the lines, and only those
 * addressed to Recv are returned. One test starts MB.exe as its own process instead and finds the
 * report in its redirected standard output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Miniblink;
using Xunit;

namespace MB.Tests
{
    /// <summary>
    /// MB.exe's Main run in this process (so its windows can be reached) on pages served here, with a
    /// receiving window handle that no window owns: each report ends in SendCopyDataStruct, whose trace
    /// line is caught here.
    /// </summary>
    public class MBTests
    {
        /// <summary>
        /// Passed as the -r argument; Run keeps only trace lines that start with "WM_COPYDATA to "
        /// followed by this value, so any other trace output is ignored.
        /// </summary>
        const string Recv = "4242";
        /// <summary>
        /// Path without its leading slash, mapped to the page body; Page writes it and the server
        /// thread reads it, both under a lock on this dictionary.
        /// </summary>
        static readonly Dictionary<string, string> pages = new Dictionary<string, string>();
        /// <summary>
        /// Static initializers run in textual order, so pages already exists when Serve starts the
        /// thread that reads it.
        /// </summary>
        static readonly string site = Serve();

        /// <summary>Serves the pages on 127.0.0.1 by path (a page "Location: url" redirects there); the site's URL.</summary>
        static string Serve()
        {
            // Port 0 lets the system choose a free loopback port; the listener is stopped at once
            // and only its number is kept, because the HttpListener prefix needs an explicit port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // A background thread, so it never keeps the test process alive; it handles one
            // request at a time, forever.
            new Thread(() =>
            {
                while (true)
                {
                    var context = server.GetContext();
                    string page;
                    lock (pages)
                        pages.TryGetValue(context.Request.Url.AbsolutePath.Substring(1), out page);
                    if (page == null)
                        context.Response.StatusCode = 404;
                    else if (page.StartsWith("Location: "))
                        context.Response.Redirect(page.Substring(10));
                    else
                    {
                        var bytes = Encoding.UTF8.GetBytes(page);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    // Unknown paths end here with status 404 and an empty body.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        /// <summary>
        /// Registering a path again replaces its page; the result is the full URL to hand to the
        /// dialog.
        /// </summary>
        static string Page(string path, string page)
        {
            lock (pages)
                pages[path] = page;
            return site + path;
        }

        /// <summary>
        /// The title "Page" is the caption expected when a dialog has no fixed title of its own.
        /// </summary>
        static string Script(string script) => "<html><head><title>Page</title></head><body><script>" + script + "</script></body></html>";

        /// <summary>
        /// Write is ignored and only whole lines are kept; the lock is there because trace output
        /// can come from threads other than the caller's.
        /// </summary>
        class Reports : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message)
            {
                lock (Lines) Lines.Add(message);
            }
        }

        /// <summary>
        /// Runs Main(args) on an STA thread; page runs once the dialog's page has loaded and no
        /// loading form is left open. Returns the exit code, the WM_COPYDATA contents sent and
        /// whether a loading form was seen open.
        /// </summary>
        static (int code, List<string> sent, bool loading) Run(string[] args, Action<MiniblinkForm> page)
        {
            // Main is private and static, hence the NonPublic | Static lookup; its boxed int
            // result is unboxed where Invoke is called.
            var main = typeof(FrmLoading).Assembly.GetType("MB.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var reports = new Reports();
            int code = -1;
            Exception error = null;
            var loading = false;
            var thread = new Thread(() =>
            {
                var done = false;
                EventHandler idle = (s, e) =>
                {
                    // This runs on every idle of the dialog thread; loading is sticky, so a
                    // loading form seen even once stays recorded.
                    var forms = Application.OpenForms.Cast<Form>().ToList();
                    loading |= forms.Any(f => f is FrmLoading && f.Visible);
                    var mb = forms.OfType<MiniblinkForm>().FirstOrDefault(f => f.Visible && f.Url != null);
                    // done makes page run only once, and only after every FrmLoading has left
                    // OpenForms, visible or not.
                    if (done || mb == null || forms.Any(f => f is FrmLoading))
                        return;
                    done = true;
                    try { page(mb); }
                    catch (Exception ex) { error = ex; mb.Close(); }
                };
                Application.Idle += idle;
                try { code = (int)main.Invoke(null, new object[] { args }); }
                catch (Exception ex) { error = ex; }
                Application.Idle -= idle;
            });
            // WinForms needs a single-threaded apartment, and it must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            // Added before the thread starts so that no report is missed, and removed in finally
            // even when the join times out.
            Trace.Listeners.Add(reports);
            try
            {
                thread.Start();
                Assert.True(thread.Join(60000), "dialog still open");
            }
            finally
            {
                Trace.Listeners.Remove(reports);
            }
            if (error != null)
                throw new Exception("run failed", error);
            // The content is whatever follows the first ": "; e.g. "WM_COPYDATA to 4242 not
            // handled: {...}" gives "{...}".
            lock (reports.Lines)
                return (code, reports.Lines.Where(l => l.StartsWith("WM_COPYDATA to " + Recv)).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList(), loading);
        }

        /// <summary>
        /// Only the id and URL vary; -o, -r and -n are the same for every run.
        /// </summary>
        static string[] Args(string id, string url) => new[] { "-i", id, "-u", url, "-o", "0", "-r", Recv, "-n", "u1" };

        /// <summary>
        /// Each id with its expected caption (null means the page's own title) and client size;
        /// closing the dialog by hand must give Cancel after a loading form was shown.
        /// </summary>
        [Theory]
        [InlineData("0", null, 482, 714)]
        [InlineData("1", "授权绑定微赞", 460, 380)]
        [InlineData("2", "快手授权", 1024, 768)]
        [InlineData("3", "给用户的一封信", 520, 628)]
        [InlineData("4", "芯象权限提醒", 468, 404)]
        [InlineData("5", null, 1178, 782)]
        [InlineData("6", null, 790, 556)]
        [InlineData("7", null, 1178, 782)]
        [InlineData("8", "多平台直播", 476, 800)]
        public void EachIdOpensItsDialogOnItsUrlAndClosingItIsNotOk(string id, string title, int width, int height)
        {
            var url = Page("page", Script("var x = 1;"));
            var (code, _, loading) = Run(Args(id, url), mb =>
            {
                Assert.Equal(url, mb.Url);
                // Without a fixed title the caption follows the page's title.
                Assert.Equal(title ?? "Page", mb.Text);
                Assert.Equal(new Size(width, height), mb.ClientSize);
                mb.Close();
            });
            Assert.True(loading);
            Assert.Equal((int)DialogResult.Cancel, code);
        }

        [Fact]
        public void BadArgumentsAndUnknownIdGiveNoDialogAndCancel()
        {
            // The first call lacks the other arguments and the second uses id 9, past the tested
            // 0–8; the delegate fails the test if either one opens a dialog.
            Assert.Equal((int)DialogResult.Cancel, Run(new[] { "-i", "0" }, mb => Assert.Fail("a dialog opened")).code);
            Assert.Equal((int)DialogResult.Cancel, Run(Args("9", "http://127.0.0.1/x"), mb => Assert.Fail("a dialog opened")).code);
        }

        [Fact]
        public void ExeEndsOkWithItsReportWhenThePageCallsItsResult()
        {
            // The page is a temporary file passed as a file URI, so the served site is not used;
            // it is deleted in finally.
            var page = Path.Combine(Path.GetTempPath(), "mb-letter-" + Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(page, Script("SetResult(\"0\");"));
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MB.exe"), string.Join(" ", Args("3", new Uri(page).AbsoluteUri)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Mono reads this variable to send Trace output to standard output, which is
            // redirected, so the report line can be found there.
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            try
            {
                using (var mb = Process.Start(start))
                {
                    // Reading starts before WaitForExit, so a full output pipe cannot stall the
                    // child process.
                    var output = mb.StandardOutput.ReadToEndAsync();
                    Assert.True(mb.WaitForExit(60000), "dialog still open");
                    Assert.Equal((int)DialogResult.OK, mb.ExitCode);
                    Assert.Contains("WM_COPYDATA to " + Recv + " not handled: {\"type\":66,\"content\":\"0\"}", output.Result);
                }
            }
            finally
            {
                File.Delete(page);
            }
        }

        [Theory]
        [InlineData("0", "nativeUserAccountObject.setUserAccountInfo('{\"uid\":1}')", "{\"type\":74,\"content\":\"{\\\"uid\\\":1}\"}")]
        [InlineData("1", "nativeScanCodeObject.scanOK('ok')", "{\"type\":67,\"content\":\"ok\"}")]
        [InlineData("4", "SetUserAccountInfo('qr')", "{\"type\":73,\"content\":\"qr\"}")]
        [InlineData("5", "Logout()", "{\"type\":71,\"content\":\"\"}")]
        public void PageCallReachesTheProxyWhichReportsAndClosesOk(string id, string script, string report)
        {
            // The page's own script closes the dialog, so the delegate does nothing.
            var (code, sent, _) = Run(Args(id, Page("call", Script(script))), mb => { });
            Assert.Equal((int)DialogResult.OK, code);
            Assert.Contains(report, sent);
        }

        [Fact]
        public void PageResizesAndRestylesItsWindow()
        {
            // After the first call the second, whose width is 0, must leave the size at 800x600;
            // the style call removes the border.
            var script = "SetFormSize('{\"width\":\"800\",\"height\":\"600\"}'); SetFormSize('{\"width\":\"0\",\"height\":\"500\"}'); setFormStyle('{\"formBorderStyle\":\"none\"}');";
            Run(Args("0", Page("login", Script(script))), mb =>
            {
                Assert.Equal(new Size(800, 600), mb.ClientSize);
                Assert.Equal(FormBorderStyle.None, mb.FormBorderStyle);
                Assert.NotNull(mb.Region);
                Assert.True(mb.DropByClass);
                mb.Close();
            });
        }

        [Fact]
        public void LetterClosesOnlyOnZeroAndReportsEachResult()
        {
            // The page first reports '1' and the dialog must still be visible; the script run here
            // reports '0', which closes it with OK.
            var (code, sent, _) = Run(Args("3", Page("letter", Script("SetResult('1');"))), mb =>
            {
                Assert.True(mb.Visible);
                mb.RunJs("SetResult('0')");
            });
            Assert.Equal((int)DialogResult.OK, code);
            // The first collected report is skipped; both SetResult reports follow it in order.
            Assert.Equal(new[] { "{\"type\":66,\"content\":\"1\"}", "{\"type\":66,\"content\":\"0\"}" }, sent.Skip(1));
        }

        [Fact]
        public void KuaishouReportsTheCallbackUrlOnlyAfterTheGrant()
        {
            // A callback before the grant is not taken; the grant redirects to the one that is.
            var callback = Page("cb", Script("var x = 1;")) + "?code=c1&state=s1";
            var grant = Page("oauth2/web/api/grant", "Location: " + callback);
            var (code, sent, _) = Run(Args("2", site + "cb?code=c0&state=s0"), mb => mb.LoadUri(grant));
            Assert.Equal((int)DialogResult.OK, code);
            Assert.Equal("{\"type\":75,\"content\":\"{\\\"url\\\":\\\"" + callback + "\\\"}\"}", Assert.Single(sent, r => r.Contains("\"type\":75")));
        }
    }
}
