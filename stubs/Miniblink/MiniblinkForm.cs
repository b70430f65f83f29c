// Stand-in for the Miniblink browser window (a renderer, not served): a form holding the stand-in
// MiniblinkBrowser. It starts loading once it is shown, and raises CopyDataEvent for WM_COPYDATA.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Miniblink
{
    public class MiniblinkForm : Form
    {
        const int WM_COPYDATA = 0x004A;

        readonly MiniblinkBrowser browser = new MiniblinkBrowser { Dock = DockStyle.Fill };
        string pendingUri;
        bool shown;

        public event EventHandler<NetResponseEventArgs> NetResponse;
        public event EventHandler<LoadUrlBeginEventArgs> LoadUrlBegin;
        public event EventHandler UrlChanged;
        public event EventHandler DocumentReady;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<NavigateEventArgs> NavigateBefore;
        public event EventHandler<CopyDataEventArgs> CopyDataEvent;

        /// <summary>transparent asks for a layered window; the stand-in draws no page, so it is not used.</summary>
        public MiniblinkForm(bool transparent)
        {
            Controls.Add(browser);
            browser.NetResponse += (s, e) => NetResponse?.Invoke(this, e);
            browser.LoadUrlBegin += (s, e) => LoadUrlBegin?.Invoke(this, e);
            browser.UrlChanged += (s, e) => UrlChanged?.Invoke(this, e);
            browser.DocumentReady += (s, e) => DocumentReady?.Invoke(this, e);
            browser.ConsoleMessage += (s, e) => ConsoleMessage?.Invoke(this, e);
            browser.NavigateBefore += (s, e) => NavigateBefore?.Invoke(this, e);
        }

        public BrowserContext Context { get; } = new BrowserContext();

        public string DocumentTitle => browser.DocumentTitle;

        public string Url => browser.Url;

        /// <summary>Lets the window be dragged by the page's elements of the drag class.</summary>
        public bool DropByClass { get; set; }

        /// <summary>Lets the page's transparent pixels show through; the stand-in draws no page.</summary>
        public void SetFormTransparencyKey(bool enable)
        {
        }

        public void SetProxy(WKEProxy proxy) => browser.SetProxy(proxy);

        public void RegisterNetFunc(object obj) => browser.RegisterNetFunc(obj);

        public object RunJs(string js) => browser.RunJs(js);

        public object CallJsFunc(string name, object[] args) => browser.CallJsFunc(name, args);

        /// <summary>Loads uri; before the window is shown the load waits for it.</summary>
        public void LoadUri(string uri)
        {
            if (shown)
            {
                browser.LoadUri(uri);
            }
            else
            {
                pendingUri = uri;
            }
        }

        public void StopLoading()
        {
            pendingUri = null;
            browser.StopLoading();
        }

        /// <summary>Runs action(this) on the window's thread; nothing when the window is gone.</summary>
        public void SafeInvoke(Action<object> action)
        {
            try
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                if (InvokeRequired)
                {
                    Invoke(new Action(() => action(this)));
                }
                else
                {
                    action(this);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        protected override void OnShown(EventArgs e)
        {
            shown = true;
            // The load starts before the Shown handlers run, which may open a modal window.
            if (pendingUri != null)
            {
                browser.LoadUri(pendingUri);
                pendingUri = null;
            }
            base.OnShown(e);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA && m.LParam != IntPtr.Zero)
            {
                var data = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                var bytes = new byte[data.cbData];
                Marshal.Copy(data.lpData, bytes, 0, data.cbData);
                CopyDataEvent?.Invoke(this, new CopyDataEventArgs { Content = Encoding.Default.GetString(bytes) });
                m.Result = new IntPtr(1);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
