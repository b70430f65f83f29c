/*
 * Hosts the WebView browser in a borderless form that stays hidden and off-screen until the first
 * page load finishes, and relays browser and window events to the host over RPC. On Load it polls
 * the RPC proxy for creation data and reports its window handle. It then builds a BrowserControl
 * from that data, wires the event handlers, and hands itself and the control to
 * BrowserOperationImpl. Each event handler fetches the proxy and sends OnBrowserEvent with a name
 * and a string or JSON payload, without awaiting the send. The form refuses to close except
 * through Application.Exit.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using VZUtils;
using NortaRix.WebView.Interface;
using NortaRix.Process.Watcher;
using NortaRix.WebView.RPC;
using Newtonsoft.Json;

namespace NortaRix.WebView.WV2.Process
{
    public class Form1 : Form
    {
        /// <summary>
        /// Number of failed polls InitAsync tolerates. The check is count &gt; TRY_COUNT, so counts
        /// 0 through 30 give up to 31 attempts, one second apart.
        /// </summary>
        const int TRY_COUNT = 30;
        /// <summary>
        /// Background watch started by ExitWatchMainProcess. Each call stops the previous watch
        /// before replacing it.
        /// </summary>
        private CancellationTask processTask;


        private static global::Serilog.ILogger logger => NortaRix.Log.Serilog.SLog.Logger;

        /// <summary>
        /// Thread-safe store of values keyed by string, used through GetJsResult and SetJsResult.
        /// </summary>
        public ConcurrentDictionary<string, object> JSResult { get; private set; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Forces the form hidden every time the window is created before the first page load, so it
        /// never flashes on screen (Mono reads CreateParams on every style change, so an unconditional
        /// hide would keep the form from ever being shown).
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                if (!loadEndOK) this.Visible = false;
                return base.CreateParams;
            }
        }

        BrowserOperationImpl operImpl;
        WV2RPCClient client;
        public Form1(WV2RPCClient client, BrowserOperationImpl operImpl)
        {
            // Starts borderless at 1x1. The location is computed from the current Width and
            // Height, which at 1x1 gives (-1, 0), one pixel left of the screen edge.
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(1, 1); //设置一个可见的最小状态
            this.client = client;
            this.operImpl = operImpl;
            // Load starts InitAsync, and Shown sends OnShown to the host.
            this.Load += Form1_Load;
            this.Shown += Form_Shown;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(-Width, -Height + 1);
        }

        private void Form1_Shown(object sender, EventArgs e) { }

        private void Form1_Load(object sender, EventArgs e)
        {
            InitAsync();
        }

        private async void InitAsync()
        {
            string scripts;
            CreateBrowserData data = null;
            int count = 0;
            logger.Debug("Init begin");
            // Each pass with no proxy, or with a proxy that returns no data, counts one failed
            // attempt and then sleeps for one second with Thread.Sleep.
            while (data == null)
            {
                logger.Debug($"Init begin count:{count}");
                if (count > TRY_COUNT)
                {
                    // Returns silently once the attempts run out, leaving the form with no browser
                    // and operImpl with no WV or Form.
                    return;
                }
                var proxy = await client?.GetProxy();
                if (proxy == null)
                {
                    Thread.Sleep(1000);
                    count++;
                    continue;
                }
                data = await proxy?.GetCreateData();
                if (data != null)
                {
                    // Reading Handle forces the window handle to be created. Its value is sent as
                    // a decimal string in the OnCreated payload.
                    var hWnd = this.Handle;
                    await proxy?.OnBrowserEvent("OnCreated", hWnd.ToInt64().ToString());
                    break;
                }
                else
                {
                    Thread.Sleep(1000);
                    count++;
                }
            }
            if (data == null)
            {
                logger.Error("data is null");
                return;
            }
            // Logs the creation data as JSON. A serialization failure is ignored, so it cannot
            // stop startup.
            try
            {
                string jsonStr = JsonConvert.SerializeObject(data);
                logger.Information($"create data:{jsonStr}");
            }
            catch
            {
            }
            scripts = null;
            // Initial scripts are requested only when the creation data says they exist. The reply
            // to OnInitScripts is the script text itself.
            if (data.existInitScript)
            {
                var p = await client?.GetProxy();
                scripts = await p.OnBrowserEvent("OnInitScripts", "");
                logger.Information($"scripts:{scripts}");
            }
            browserControl = new BrowserControl(data.uri, false, data.enableDevTools)
            {
                Dock = DockStyle.Fill,
            };
            if (!String.IsNullOrEmpty(scripts))
            {
                // After the control initializes, the fetched scripts are registered with
                // CoreWebView2 to run whenever a document is created. This handler is attached
                // before Form_OnInitialization.
                browserControl.OnInitialization += async (object sender, EventArgs e) =>
                {
                    await (browserControl.Browser as NortaRixWebView2).CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(scripts);
                };
            }
            // The host sends the style as the integer value of a FormBorderStyle and the colour as
            // a packed ARGB integer.
            this.FormBorderStyle = (System.Windows.Forms.FormBorderStyle)data.style;
            this.BackColor = Color.FromArgb(data.color);
            browserControl.OnInitialization += Form_OnInitialization;
            browserControl.OnConsoleError += Form_OnConsoleError;
            browserControl.OnRequestSource += Form_OnRequestSource;
            browserControl.OnRequestResponseSource += Form_OnRequestResponseSource;
            browserControl.LoadUrlStart += Form_LoadUrlStart;
            browserControl.LoadUrlEnd += Form_LoadUrlEnd;
            browserControl.OnPostMessage += Form_OnPostMessage;
            browserControl.HandleCreated += BrowserControl_HandleCreated;
            browserControl.MouseMove += BrowserControl_MouseMove;
            browserControl.MouseDown += BrowserControl_MouseDown;
            browserControl.MouseUp += BrowserControl_MouseUp;
            Controls.Add(browserControl);
            // Only from here on do RPC operations reach the browser and this form.
            operImpl.WV = browserControl;
            operImpl.Form = this;
            logger.Information("InitAsync completed");
        }

        /// <summary>
        /// Mouse event arguments are serialized whole with Json.NET and sent without awaiting the
        /// send. When the proxy is null, the event is dropped.
        /// </summary>
        private async void BrowserControl_MouseUp(object sender, MouseEventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("MouseUp", JsonConvert.SerializeObject(e));
        }

        private async void BrowserControl_MouseDown(object sender, MouseEventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("MouseDown", JsonConvert.SerializeObject(e));
        }

        private async void BrowserControl_MouseMove(object sender, MouseEventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("MouseMove", JsonConvert.SerializeObject(e));
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Works with CreateParams: any attempt to show the form before the first page load
            // ends is turned back into hidden.
            if (this.Visible && !loadEndOK)
            {
                this.Visible = false;
            }
        }

        private void BrowserControl_HandleCreated(object sender, EventArgs e)
        {
        }

        private async void Form_OnPostMessage(object sender, PostMessageEventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnPostMessage", JsonConvert.SerializeObject(e));
        }

        /// <summary>
        /// Set by the first LoadUrlEnd and never reset, so once one page has loaded the form may be
        /// shown.
        /// </summary>
        bool loadEndOK = false;

        private async void Form_LoadUrlEnd(object sender, string e)
        {
            // Set before the proxy is awaited, so the flag is already true by the time the host
            // receives OnLoadEnd.
            loadEndOK = true;
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnLoadEnd", e);
        }

        private async void Form_LoadUrlStart(object sender, string e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnLoadStart", e);
        }

        private async void Form_OnRequestSource(object sender, string e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnRequestSource", e);
        }

        private async void Form_OnRequestResponseSource(object sender, RequestEventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("RequestResponseSource", JsonConvert.SerializeObject(e));
        }

        private async void Form_OnConsoleError(object sender, Exception e)
        {
            var p = await client.GetProxy();
            // The exception itself is not forwarded; the host receives an empty payload.
            p?.OnBrowserEvent("OnConsoleError", "");
        }

        private async void Form_OnInitialization(object sender, EventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnInitialization", "");
        }

        private async void Form_Shown(object sender, EventArgs e)
        {
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnShown", "");
        }

        protected override async void OnActivated(EventArgs e)
        {
            // The base handler runs first, then the event is forwarded without awaiting the send.
            base.OnActivated(e);
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnActivated", "");
        }

        protected override async void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            var p = await client.GetProxy();
            p?.OnBrowserEvent("OnDeactivate", "");
        }

        public void UpdateIcon(string path)
        {
            // A missing file, or one that Icon cannot load, leaves the current icon unchanged.
            if (FileUtil.IsFileExist(path))
            {
                try
                {
                    var icon = new Icon(path);
                    this.Icon = icon;
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns null both for a missing key and for a stored null.
        /// </summary>
        public object GetJsResult(string key)
        {
            object d;
            if (JSResult.TryGetValue(key, out d))
            {
                return d;
            }
            return null;
        }

        public void SetJsResult(string key, object value)
        {
            object o;
            // Overwrites by removing any existing entry and then adding, so setting "a" to 1 and
            // then 2 leaves 2.
            JSResult.TryRemove(key, out o);
            JSResult.TryAdd(key, value);
        }

        BrowserControl browserControl;

        /// <summary>
        /// Does nothing until InitAsync has created the browser control. The value argument is not
        /// used.
        /// </summary>
        public void DisableDebug(string value)
        {
            if (browserControl == null)
            {
                return;
            }

            browserControl.DisableDebug();
        }

        public void DisableRefresh(string value)
        {
            // Logs value, which is otherwise unused, and does nothing until the browser control
            // exists.
            logger.Information($"DisableRefresh value:{value}");
            if (browserControl == null)
            {
                return;
            }

            browserControl.DisableRefresh();
        }

        public bool ExitWatchMainProcess(string pidStr)
        {
            // Stops any earlier watch with a 1000 argument, then starts one that waits in
            // one-second slices and calls Application.Exit when the process ends. That exit closes
            // the form with CloseReason.ApplicationExitCall, the one reason OnFormClosing lets
            // through. A non-numeric id or a missing process returns false.
            try
            {
                int pid = int.Parse(pidStr);
                var p = System.Diagnostics.Process.GetProcessById(pid);
                processTask?.Stop(1000);
                processTask = TaskExt.RealTimeRun(() =>
                {
                    do
                    {
                        bool has = p.HasExited;
                    }
                    while (!p.WaitForExit(1000));
                    Application.Exit(new System.ComponentModel.CancelEventArgs());
                });
            }
            catch
            {
                return false;
            }
            return true;
        }

        //关闭时不退出
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Any close not caused by Application.Exit, such as the user closing the window, is
            // cancelled.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                e.Cancel = true;
            }
        }

    }
}
