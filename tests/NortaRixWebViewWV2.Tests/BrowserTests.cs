/*
 * Tests the WebView2-backed browser control and form on one WinForms UI thread that every test
 * shares through a class fixture. Each test instance makes a fresh temp folder, empties the
 * WebViewManager helper list and initialises a helper whose folders sit in that temp folder.
 * Dispose removes whatever the test added to the shared form and deletes the folder. All UI work
 * goes through OnUi, and browser events are queued in BlockingCollections that Take waits on for
 * up to 30 seconds each.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NortaRix.WebView.Interface;
using Xunit;

namespace NortaRix.WebView.WV2.Tests
{
    /// <summary>
    /// One WinForms UI thread for all the tests (Mono's WindowsFormsSynchronizationContext serves only the first UI
    /// thread of a process).
    /// </summary>
    public sealed class UiThread : IDisposable
    {
        readonly Thread thread;
        public Form Form;

        public UiThread()
        {
            // Set from the form's Load event, so the constructor returns once the message loop
            // runs and Form accepts Invoke calls; after 30 seconds it returns anyway without
            // throwing.
            var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                Form = new Form();
                Form.Load += (s, e) => ready.Set();
                // Blocks this thread in the message loop until Dispose calls ExitThread.
                Application.Run(Form);
            });
            // WinForms and the COM-based browser need a single-threaded apartment on their UI
            // thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait(30000);
        }

        public void Dispose()
        {
            // ExitThread must run on the UI thread to end the loop Application.Run started; Join
            // then waits up to 10 seconds.
            Form.Invoke(new Action(() => Application.ExitThread()));
            thread.Join(10000);
        }
    }

    /// <summary>The in-process browser (BrowserControl, BrowserForm) on the WinForms UI thread.</summary>
    public class BrowserTests : IClassFixture<UiThread>, IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "wv2-" + Guid.NewGuid().ToString("N"));
        readonly Form form;
        readonly NortaRixWebView2Helper helper;

        [ComVisible(true)]
        public class Saver
        {
            /// <summary>
            /// Holds the last text that page script passed to OnSave through the Save binding.
            /// </summary>
            public string Saved;

            public bool OnSave(string text)
            {
                Saved = text;
                return true;
            }
        }

        static BrowserTests()
        {
            // The runner's exit watchdog starts the first timer of the process while Mono shuts down, and Mono
            // asserts when it aborts a thread inside the timer scheduler's static constructor: start it now.
            new System.Threading.Timer(_ => { }).Dispose();
        }

        public BrowserTests(UiThread ui)
        {
            form = ui.Form;
            Directory.CreateDirectory(dir);
            // Stops helpers registered by an earlier test from being picked up by this one.
            WebViewManager.Helpers.Clear();
            // Init sets the process-wide folders each browser falls back to: this test's own.
            helper = new NortaRixWebView2Helper();
            helper.Init(Path.Combine(dir, "appdata"), dir);
        }

        public void Dispose()
        {
            // The form is shared across tests, so controls left on it would carry into the next
            // test; the return 0 only satisfies OnUi's Func signature.
            OnUi(() => { foreach (Control c in form.Controls) c.Dispose(); form.Controls.Clear(); return 0; });
            WebViewManager.Helpers.Clear();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// Invoke runs f synchronously on the UI thread and returns its boxed result, cast back
        /// here.
        /// </summary>
        T OnUi<T>(Func<T> f) => (T)form.Invoke(f);

        string Page(string name, string title)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, $"<html><head><title>{title}</title></head><body></body></html>");
            // The load events are compared with this file URI, so each page is addressed by its
            // AbsoluteUri.
            return new Uri(path).AbsoluteUri;
        }

        static T Take<T>(BlockingCollection<T> items)
        {
            // Fails the test after 30 seconds instead of blocking forever when an event never
            // arrives.
            Assert.True(items.TryTake(out var item, 30000));
            return item;
        }

        [Fact]
        public async Task BrowserControlLoadsBindsObjectsRunsScriptsAndLoadsUris()
        {
            WebViewManager.Add(helper);
            string first = Page("first.html", "First"), second = Page("second.html", "Second");
            var starts = new BlockingCollection<string>();
            var ends = new BlockingCollection<string>();
            var messages = new BlockingCollection<PostMessageEventArgs>();
            var control = OnUi(() =>
            {
                var c = new BrowserControl(first) { Dock = DockStyle.Fill };
                c.LoadUrlStart += (s, e) => starts.Add(e);
                c.LoadUrlEnd += (s, e) => ends.Add(e);
                c.OnPostMessage += (s, e) => messages.Add(e);
                form.Controls.Add(c);
                return c;
            });
            // The initial URL raises LoadUrlStart and then LoadUrlEnd, each asserted in turn.
            Assert.Equal(first, Take(starts));
            Assert.Equal(first, Take(ends));
            // The browser keeps its data in the registered helper's folder.
            var core = OnUi(() => ((NortaRixWebView2)control.Browser).CoreWebView2);
            Assert.Equal(Path.GetFullPath(helper.UserDataPath), core.Environment.UserDataFolder);

            var saver = new Saver();
            OnUi(() =>
            {
                control.RegisterObj("saver", saver);
                control.BindFunction("Save", "saver");
                return 0;
            });
            // Save reaches saver.OnSave through the binding, and postMessage's Key and Value
            // arrive as the event's Key and Content; the script's final true is the awaited
            // result.
            Assert.True(await OnUi(() => control.RunJs("Save('draft'); window.chrome.webview.postMessage({ Key: 'saved', Value: 'yes' }); true")));
            Assert.Equal("draft", saver.Saved);
            var message = Take(messages);
            Assert.Equal("saved", message.Key);
            Assert.Equal("yes", message.Content);

            OnUi(() => { control.LoadUri(second); return 0; });
            // The first page's end event was already taken, so this one belongs to the second
            // load.
            Assert.Equal(second, Take(ends));
            Assert.Equal("Second", OnUi(() => core.DocumentTitle));
        }

        [Fact]
        public void ClearCacheDeletesTheFolderTheBrowserUses()
        {
            // The helper is initialised but not registered, as in the host process.
            var ends = new BlockingCollection<string>();
            var control = OnUi(() =>
            {
                var c = new BrowserControl(Page("page.html", "Page"));
                c.LoadUrlEnd += (s, e) => ends.Add(e);
                form.Controls.Add(c);
                return c;
            });
            Take(ends);
            var folder = OnUi(() => ((NortaRixWebView2)control.Browser).CoreWebView2.Environment.UserDataFolder);
            Assert.True(Directory.Exists(folder));
            // ClearCache deletes the folder the running browser uses but keeps AppDataFolder, as
            // the next two assertions check.
            helper.ClearCache();
            Assert.False(Directory.Exists(folder));
            Assert.True(Directory.Exists(helper.AppDataFolder));
        }

        [Fact]
        public void ClearCacheOnAHelperWithoutInitDeletesTheUserDataOfTheInitialisedOne()
        {
            Directory.CreateDirectory(helper.UserDataPath);
            // This helper never had Init called; the assertions check it deletes the user data
            // folder set up by the constructor's Init and leaves AppDataFolder.
            new NortaRixWebView2Helper().ClearCache();
            Assert.False(Directory.Exists(helper.UserDataPath));
            Assert.True(Directory.Exists(helper.AppDataFolder));
        }

        [Fact]
        public async Task ClearCacheAsyncBeforeTheCoreIsReadyCompletes()
        {
            // The control is never shown, so its core is not created; the test passes if the task
            // completes without throwing.
            await OnUi(() => new NortaRixWebView2().ClearCacheAsync());
        }

        [Fact]
        public async Task AllowDragBrowserFormPageStartsADragThroughItsProxy()
        {
            var ends = new BlockingCollection<string>();
            var url = Page("drag.html", "Drag");
            var browserForm = OnUi(() =>
            {
                var f = new AllowDragBrowserForm(url);
                f.LoadUrlEnd += (s, e) => ends.Add(e);
                f.Show();
                return f;
            });
            Assert.Equal(url, Take(ends));
            Assert.False(browserForm.Proxy.Drag);
            // The assertions before and after check that calling this page function through script
            // sets the proxy's Drag flag.
            Assert.True(await OnUi(() => browserForm.RunJs("drag6BC4BB06C0C0481BA2BA7165E24508BD(); true")));
            Assert.True(browserForm.Proxy.Drag);
        }
    }
}
