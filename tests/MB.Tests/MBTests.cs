using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Miniblink;
using Xunit;

namespace MB.Tests
{
    /// <summary>
    /// MB.exe's Main run in this process (so the page side of the stand-in browser can be reached),
    /// with a receiving window handle that no window owns: each report ends in SendCopyDataStruct,
    /// whose trace line is caught here.
    /// </summary>
    public class MBTests
    {
        const string Recv = "4242";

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
                    var forms = Application.OpenForms.Cast<Form>().ToList();
                    loading |= forms.Any(f => f is FrmLoading && f.Visible);
                    var mb = forms.OfType<MiniblinkForm>().FirstOrDefault(f => f.Visible && f.Url != null);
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
            thread.SetApartmentState(ApartmentState.STA);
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
            lock (reports.Lines)
                return (code, reports.Lines.Where(l => l.StartsWith("WM_COPYDATA to " + Recv)).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList(), loading);
        }

        static string[] Args(string id, string url) => new[] { "-i", id, "-u", url, "-o", "0", "-r", Recv, "-n", "u1" };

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
            var url = "http://127.0.0.1/page" + id;
            var (code, _, loading) = Run(Args(id, url), mb =>
            {
                Assert.Equal(url, mb.Url);
                // Without a fixed title the caption follows the page's title.
                Assert.Equal(title ?? mb.DocumentTitle, mb.Text);
                Assert.Equal(new Size(width, height), mb.ClientSize);
                mb.Close();
            });
            Assert.True(loading);
            Assert.Equal((int)DialogResult.Cancel, code);
        }

        [Fact]
        public void BadArgumentsAndUnknownIdGiveNoDialogAndCancel()
        {
            Assert.Equal((int)DialogResult.Cancel, Run(new[] { "-i", "0" }, mb => Assert.Fail("a dialog opened")).code);
            Assert.Equal((int)DialogResult.Cancel, Run(Args("9", "http://127.0.0.1/x"), mb => Assert.Fail("a dialog opened")).code);
        }

        [Theory]
        [InlineData("0", "SetUserAccountInfo", "{\"uid\":1}", "{\"type\":74,\"content\":\"{\\\"uid\\\":1}\"}")]
        [InlineData("1", "ScanOK", "ok", "{\"type\":67,\"content\":\"ok\"}")]
        [InlineData("4", "SetUserAccountInfo", "qr", "{\"type\":73,\"content\":\"qr\"}")]
        [InlineData("8", "SetResult", "0", "{\"type\":66,\"content\":\"0\"}")]
        [InlineData("5", "Logout", null, "{\"type\":71,\"content\":\"\"}")]
        public void PageCallReachesTheProxyWhichReportsAndClosesOk(string id, string func, string arg, string report)
        {
            var (code, sent, _) = Run(Args(id, "https://127.0.0.1/p"), mb => mb.CallNetFunc(func, arg == null ? new object[0] : new object[] { arg }));
            Assert.Equal((int)DialogResult.OK, code);
            Assert.Equal(report, sent.Last());
        }

        [Fact]
        public void PageResizesAndRestylesItsWindow()
        {
            Run(Args("0", "https://127.0.0.1/login"), mb =>
            {
                mb.CallNetFunc("SetFormSize", "{\"width\":\"800\",\"height\":\"600\"}");
                mb.CallNetFunc("SetFormSize", "{\"width\":\"0\",\"height\":\"500\"}");
                Assert.Equal(new Size(800, 600), mb.ClientSize);
                mb.CallNetFunc("setFormStyle", "{\"formBorderStyle\":\"none\"}");
                Assert.Equal(FormBorderStyle.None, mb.FormBorderStyle);
                Assert.NotNull(mb.Region);
                Assert.True(mb.DropByClass);
                mb.Close();
            });
        }

        [Fact]
        public void LetterClosesOnlyOnZeroAndReportsEachResult()
        {
            var (code, sent, _) = Run(Args("3", "https://127.0.0.1/letter"), mb =>
            {
                mb.CallNetFunc("SetResult", "1");
                Assert.True(mb.Visible);
                mb.CallNetFunc("SetResult", "0");
            });
            Assert.Equal((int)DialogResult.OK, code);
            Assert.Equal(new[] { "{\"type\":66,\"content\":\"1\"}", "{\"type\":66,\"content\":\"0\"}" }, sent.Skip(1));
        }

        [Fact]
        public void KuaishouReportsTheCallbackUrlOnlyAfterTheGrant()
        {
            var callback = "https://127.0.0.1/cb?code=c1&state=s1";
            var (code, sent, _) = Run(Args("2", "https://127.0.0.1/login"), mb =>
            {
                // The page's own navigations: a callback before the grant is not taken.
                foreach (var url in new[] { callback, "https://127.0.0.1/oauth2/web/api/grant", callback })
                {
                    mb.LoadUri(url);
                    while (mb.Url != url)
                        Application.DoEvents();
                }
            });
            Assert.Equal((int)DialogResult.OK, code);
            Assert.Equal("{\"type\":75,\"content\":\"{\\\"url\\\":\\\"" + callback + "\\\"}\"}", Assert.Single(sent, r => r.Contains("\"type\":75")));
        }
    }
}
