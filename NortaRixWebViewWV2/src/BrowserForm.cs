/*
 * Hosts a BrowserControl docked to fill the form and re-raises its events with the form as sender.
 * Mouse events from the control are replayed as this form's own mouse events, so handlers attached
 * to the form see clicks made inside the page. Scripting, navigation and cache calls pass through
 * to the control. The form title follows the document title unless Fixed is set.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NortaRix.WebView.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NortaRix.WebView.WV2
{
    public class BrowserForm : WebViewBaseForm
    {
        public string inputUrl
        {
            get; private set;
        }
        /// <summary>
        /// 使用代理
        /// </summary>
        public bool UseProxy
        {
            get; private set;
        }

        public override event EventHandler<string> LoadUrlStart;
        public override event EventHandler OnInitialization;
        public override event EventHandler<string> LoadUrlEnd;
        public override event EventHandler<Exception> LoadUrlError;
        public override event EventHandler<CopyDataEventArgs> CopyDataEvent;
        public override event EventHandler<string> OnRequestSource;
        public override event EventHandler<Exception> OnConsoleError;
        public override event EventHandler<string>? OnRegisterObjectSuccess;
        public override event EventHandler<PostMessageEventArgs>? OnPostMessage;

        private string _Fixed;
        /// <summary>
        /// Setting a value writes Text at once. While the value is non-empty, page title changes
        /// are ignored; an empty value lets later titles through again.
        /// </summary>
        public override string Fixed
        {
            get
            {
                return _Fixed;
            }
            set
            {
                _Fixed = value;
                SafeInvoke(() => this.Text = value);
            }
        }

        public BrowserForm(string url) : this(url, false)
        {
        }
        /// <summary>
        /// The control begins its asynchronous initialization inside CreateBrowser, so the form is
        /// built before the engine is ready.
        /// </summary>
        public BrowserForm(string url, bool useProxy) : base()
        {
            inputUrl = url;
            UseProxy = useProxy;
            CreateBrowser();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
        }

        private void CreateBrowser()
        {
            // The two-argument constructor leaves dev tools disabled.
            browser = new BrowserControl(inputUrl, UseProxy);
            browser.LoadUrlStart += (object? sender, string e) =>
            {
                LoadUrlStart?.Invoke(this, e);
            };
            browser.OnInitialization += (object? sender, EventArgs e) =>
            {
                // Init runs before the form's own OnInitialization subscribers.
                Init();
                OnInitialization?.Invoke(this, e);
            };
            browser.LoadUrlEnd += (object? sender, string e) =>
            {
                LoadUrlEnd?.Invoke(this, e);
            };
            browser.LoadUrlError += (object? sender, Exception e) =>
            {
                LoadUrlError?.Invoke(this, e);
            };
            browser.OnRequestSource += (object? sender, string e) =>
            {
                OnRequestSource?.Invoke(this, e);
            };
            browser.OnConsoleError += (object? sender, Exception e) =>
            {
                OnConsoleError?.Invoke(this, e);
            };
            browser.OnRegisterObjectSuccess+= (object? sender, string e) =>
            {
                OnRegisterObjectSuccess?.Invoke(this, e);
            };
            browser.OnPostMessage+= (object? sender, PostMessageEventArgs e) =>
            {
                OnPostMessage?.Invoke(this, e);
            };
            var c = browser as BrowserControl;
            // Always true here because browser was just assigned a BrowserControl; the check only
            // guards the cast.
            if(c != null)
            {
                c.OnTitleChanged += B_OnTitleChanged;
            }
            // Re-raising through OnMouseDown and the related methods makes the form the sender,
            // which the drag form's handlers rely on. The coordinates come from the page scripts
            // and are screen coordinates.
            if (browser is Control control)
            {                
                control.MouseDown += Browser_MouseDown;
                control.MouseUp += Browser_MouseUp;
                control.MouseMove += Browser_MouseMove;

                control.Dock = DockStyle.Fill;
                this.Controls.Add(control);
            }
           
        }

        private void B_OnTitleChanged(object? sender, string e)
        {
            // A non-empty Fixed keeps its text over page titles.
            if (!string.IsNullOrEmpty(Fixed)) return;
            SafeInvoker.WVSafeInvoke(this, () => this.Text = e.ToString());
        }

        private void Browser_MouseMove(object? sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void Browser_MouseUp(object? sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void Browser_MouseDown(object? sender, MouseEventArgs e)
        {
            OnMouseDown(e);

        }

        private void Init()
        {
        }

        /// <summary>
        /// Handles WM_COPYDATA sent to the form's own window; the inner control's CopyDataEvent is
        /// not relayed here.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            int msg = m.Msg;
            base.WndProc(ref m);

            switch (msg)
            {
                case 0x004A: //WM_COPYDATA
                    {
                        //解析回传的数据结构体
                        COPYDATASTRUCT cds =
                            (COPYDATASTRUCT)
                            Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));

                        if (cds.Length > 0)
                        {
                            byte[] data = new byte[cds.Length];
                            Marshal.Copy(cds.pData, data, 0, cds.Length);
                            string str = System.Text.Encoding.Default.GetString(data);//接收的信息

                            CopyDataEvent?.Invoke(this, new CopyDataEventArgs() { Content = str });
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Pass-throughs to the inner control; the calls are accepted before the engine has
        /// finished initializing.
        /// </summary>
        public override void RegisterObj(string objName, object obj)
        {
            browser.RegisterObj(objName, obj);
        }

        public override void UnRegisterObj(string objName)
        {
            browser.UnRegisterObj(objName);
        }

        public override Task<bool> RunJs(string code)
        {
            return browser.RunJs(code);
        }

        public override void RunJsWhenPageLoaded(string code)
        {
            browser.RunJsWhenPageLoaded(code);
        }

        public override Task<T> RunJsWithReturn<T>(string code)
        {
            return browser.RunJsWithReturn<T>(code);
        }

        public override void BindFunction(string funcName, string objName, bool hasReturn = false, string objMethodName = null)
        {
            browser.BindFunction(funcName, objName, hasReturn, objMethodName);
        }

        public override void FireRequestSource(string url)
        {
            browser.FireRequestSource(url);
        }

        public override Task<bool> SetProxy(string address)
        {
            // Always false, matching the control, whose proxy is fixed at construction.
            var task = Task.FromResult<bool>(false);
            return task;
        }

        public override void LoadUri(string uri)
        {
            browser.LoadUri(uri);
        }

        public override Task ClearCacheAsync()
        {
            return browser.ClearCacheAsync();
        }

        public override Task<Image> CapturePreview()
        {
            return browser.CapturePreview();
        }
    }
}
