/*
 * Hosts a NortaRixWebView2 inside a control and relays its engine events as this control's events,
 * with the control as sender. The constructor starts CreateBrowser without awaiting it: the inner
 * browser object exists at once, but the WebView2 environment, the event hooks on CoreWebView2 and
 * adding the view to Controls all wait for asynchronous initialization. Injected scripts post page
 * mouse events as JSON; Browser_WebMessageReceived parses them and replays them as WinForms mouse
 * events, and any other message key is raised as OnPostMessage. Most scripting members pass
 * straight through to the inner browser, and WM_COPYDATA messages sent to this window become
 * CopyDataEvent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NortaRix.WebView.Interface;

namespace NortaRix.WebView.WV2
{

    public class BrowserControl : WebViewBaseControl<NortaRixWebView2>
    {
        /// <summary>
        /// 禁用代理
        /// </summary>
        private const string NOT_USE_PROXY = "--no-proxy-server";
        /// <summary>
        /// 系统代理
        /// </summary>
        private const string SYSTEM_PROXY = "--proxy-auto-detect";
        /// <summary>
        /// A non-empty value stops document title changes from overwriting this control's Text; the
        /// title event is still raised.
        /// </summary>
        public override string Fixed { 
            get;
            set;
        }

        public override event EventHandler<string> LoadUrlStart;
        public override event EventHandler OnInitialization;
        public override event EventHandler<string> LoadUrlEnd;
        public override event EventHandler<Exception> LoadUrlError;
        public override event EventHandler<CopyDataEventArgs> CopyDataEvent;
        public override event EventHandler<string> OnRequestSource;
        /// <summary>
        /// Raised once per response, with the request and response headers and the status code;
        /// Content is always null.
        /// </summary>
        public event EventHandler<RequestEventArgs> OnRequestResponseSource;
        public override event EventHandler<Exception> OnConsoleError;
        /// <summary>
        /// Raised with the new document title through SafeInvoker.
        /// </summary>
        public event EventHandler<string> OnTitleChanged;
        public override event EventHandler<string>? OnRegisterObjectSuccess;
        public override event EventHandler<PostMessageEventArgs>? OnPostMessage;

        /// <summary>
        /// 是否使用系统代理
        /// </summary>
        public bool UseProxy
        {
            get;
            private set;
        }

        public BrowserControl(string url) : this(url, false)
        {
        }

        public BrowserControl(string url, bool useProxy) : this(url, useProxy, false)
        {

        }
        /// <summary>
        /// Held until initialization finishes, because navigation only starts at the end of
        /// CreateBrowser.
        /// </summary>
        string inputUri = "";
        /// <summary>
        /// UseProxy must be assigned before CreateBrowser, which reads it to choose the browser
        /// arguments.
        /// </summary>
        public BrowserControl(string url, bool useProxy, bool useDevTools)
        {
            inputUri = url;
            UseProxy = useProxy;
            CreateBrowser(useDevTools);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }


        /// <summary>
        /// Throws DirectoryNotFoundException if the source is missing. FileInfo.CopyTo without
        /// overwrite throws if a target file already exists. Subdirectories are listed before the
        /// destination is created, so a destination nested inside the source is not copied into
        /// itself.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string destinationDir, bool recursive)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destinationDir);

            // Get the files in the source directory and copy to the destination directory
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(targetFilePath);
            }

            // If recursive copying is enabled, copy the subdirectories
            if (recursive)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                    CopyDirectory(subDir.FullName, newDestinationDir, true);
                }
            }
        }

        /// <summary>
        /// async void: exceptions and completion are not observable by the caller, and every step
        /// after the first await runs later than the constructor.
        /// </summary>
        private async void CreateBrowser(bool enableDevTool = false)
        {
            browser = new NortaRixWebView2();
            // The mouse scripts are handed to the inner browser here, before the engine is
            // initialized.
            RegisterMouseEvent();

            browser.NavigationStarting += Browser_NavigationStarting;
            browser.NavigationCompleted += Browser_NavigationCompleted;

            browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
            browser.WebMessageReceived += Browser_WebMessageReceived;

            CoreWebView2EnvironmentOptions option = new CoreWebView2EnvironmentOptions();
            // Exactly one switch is passed: auto-detect when UseProxy is true, no proxy at all
            // when it is false.
            var proxyStr = UseProxy ? SYSTEM_PROXY : NOT_USE_PROXY;
            option.AdditionalBrowserArguments = proxyStr;
            Trace.WriteLine("webview2 proxy:" + proxyStr);


            var userDataPath = "";
            // Nothing assigns runtimePath before the check below, so the global runtime path is
            // always used.
            string? runtimePath = null;
            // Uses the first registered helper of this type as the source of the user data path;
            // if helpers exist but none matches, the global folder is used.
            if (WebViewManager.Helpers.Count > 0)
            {
                // GetType() requires an exact type match, so a subclass of the helper is not
                // chosen.
                var helper = WebViewManager.Helpers.Where(h => h.GetType() == typeof(NortaRixWebView2Helper)).FirstOrDefault() as NortaRixWebView2Helper;
                if (helper != null)
                {
                    userDataPath = helper.UserDataPath;
                }
            }
            // Empty or missing helper path falls back to the user data folder under the global
            // app data folder (the one the helper's ClearCache deletes), and a null runtime path
            // falls back to the global runtime path.
            if (string.IsNullOrEmpty(userDataPath) && !string.IsNullOrEmpty(NortaRixWebView2Helper.GlobalAppDataFolder))
            {
                // Example: a global folder of C:\App gives C:\App\WebView2\UserData. If the global
                // folder is empty too, userDataPath stays empty.
                userDataPath = Path.Combine(NortaRixWebView2Helper.GlobalAppDataFolder, "WebView2", "UserData");
            }
            if (string.IsNullOrEmpty(runtimePath))
            {
                runtimePath = NortaRixWebView2Helper.GlobalRuntimePath;
            }

            Trace.WriteLine("webview2 runtimePath:" + runtimePath);
            Trace.WriteLine("webview2 userDataPath:" + userDataPath);

            // The environment is created first and then attached. The code below runs only after
            // both awaits finish, so CoreWebView2 is available when its events are hooked.
            await browser.EnsureCoreWebView2Async(await CoreWebView2Environment.CreateAsync(runtimePath, userDataPath, option));
            browser.Dock = System.Windows.Forms.DockStyle.Fill;
            browser.Location = new Point(0, 0);
            browser.Name = "browser";
            // Dock Fill lets the parent's layout replace this size.
            browser.Size = new Size(738, 531);
            browser.TabIndex = 0;
            browser.CoreWebView2.DocumentTitleChanged += CoreWebView2_DocumentTitleChanged;

            // The "*" filter with context All makes every request raise WebResourceRequested,
            // which reaches OnRequestSource through FireRequestSource.
            browser.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
            browser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            browser.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;

            browser.OnRegisterObjectSuccess += Browser_OnRegisterObjectSuccess;

            // Turns off the page's default context menu and applies the dev tools flag passed to
            // the constructor.
            browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            browser.CoreWebView2.Settings.AreDevToolsEnabled = enableDevTool;
            // The view joins Controls only after navigation is requested, so nothing is shown
            // before initialization completes.
            browser.LoadUri(inputUri);
            this.Controls.Add(browser);

        }

        /// <summary>
        /// Re-raised with this control as sender.
        /// </summary>
        private void Browser_OnRegisterObjectSuccess(object? sender, string e)
        {
            OnRegisterObjectSuccess?.Invoke(this, e);
        }

        /// <summary>
        /// 在JS上注册鼠标回调事件
        /// </summary>
        private void RegisterMouseEvent()
        {
            // Each script posts an object whose Key names the event and whose Value carries screen
            // coordinates, the buttons bitmask and detail. Browser_WebMessageReceived depends on
            // exactly these key and field names.
            var jsMouseDown =
            @"document.addEventListener('mousedown', function (event)
            {
                let jsonObject =
                {
                    Key: 'mousedown',
                    Value:
                    {
                        X: event.screenX,
                        Y: event.screenY,
                        Button:event.buttons,
                        Detail:event.detail
                    }
                };
                window.chrome.webview.postMessage(jsonObject);
            });";
            RunJsWhenPageLoaded(jsMouseDown);

            var jsMouseUp =
            @"document.addEventListener('mouseup', function (event)
            {
                let jsonObject =
                {
                    Key: 'mouseup',
                    Value:
                    {
                        X: event.screenX,
                        Y: event.screenY,
                        Button:event.buttons,
                        Detail:event.detail
                    }
                };
                window.chrome.webview.postMessage(jsonObject);
            });";
            RunJsWhenPageLoaded(jsMouseUp);


            var jsMouseMove =
            @"document.addEventListener('mousemove', function (event)
            {
                let jsonObject =
                {
                    Key: 'mousemove',
                    Value:
                    {
                        X: event.screenX,
                        Y: event.screenY,
                        Button:event.buttons,
                        Detail:event.detail
                    }
                };
                window.chrome.webview.postMessage(jsonObject);
            });";
            RunJsWhenPageLoaded(jsMouseMove);
        }

        /// <summary>
        /// Tests three bits and ignores all others. Example: 5 gives Left|Middle, and 8 gives None.
        /// </summary>
        private static MouseButtons ConverToMouseButtons(int button)
        {
            // 0 没有键位
            // 1 左键
            // 2 右键
            // 3 左键和右键
            // 4 中键
            // 5 左键和中键


            //https://developer.mozilla.org/zh-CN/docs/Web/API/MouseEvent/buttons

            MouseButtons mouseButton = MouseButtons.None;
            if ((button & 1) == 1)
            {
                mouseButton |= MouseButtons.Left;
            }
            if ((button & 2) == 2)
            {
                mouseButton |= MouseButtons.Right;
            }
            if ((button & 4) == 4)
            {
                mouseButton |= MouseButtons.Middle;
            }

            return mouseButton;
        }
        /// <summary>
        /// A message that is not a JSON object fails the as-cast and is dropped. A message without
        /// a Key reaches the default branch with a null key.
        /// </summary>
        private void Browser_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            JObject jObject = JsonConvert.DeserializeObject(e.WebMessageAsJson) as JObject;
            if (jObject == null) return;
            string key = jObject["Key"]?.ToString();
            switch (key)
            {
                case "mousedown":
                    try
                    {
                        // Value is re-serialized to text and parsed again. A missing or malformed
                        // Value throws, and the empty catch drops the event.
                        jObject = JsonConvert.DeserializeObject(jObject["Value"]?.ToString()) as JObject;
                        float detail = 1;
                        int button = 0;
                        float x = 0, y = 0;
                        // TryParse writes 0 on failure, overriding the initial values, so a
                        // missing field yields 0. Detail is then corrected below.
                        float.TryParse(jObject["Detail"]?.ToString(), out detail);
                        float.TryParse(jObject["X"]?.ToString(), out x);
                        float.TryParse(jObject["Y"]?.ToString(), out y);
                        int.TryParse(jObject["Button"]?.ToString(), out button);
                        var mouseButton = ConverToMouseButtons(button);
                        // A zero click count, for example from a plain move, becomes 1 for
                        // MouseEventArgs.
                        if (detail == 0) detail = 1;
                        // Raised through SafeInvoker with the screen coordinates truncated to int
                        // and a wheel delta of 1.
                        SafeInvoker.WVSafeInvoke(this, () => OnMouseDown(new MouseEventArgs(mouseButton, (int)detail, (int)x, (int)y, 1)));
                    }
                    catch
                    {

                    }
                    break;
                case "mouseup":
                    try
                    {
                        jObject = JsonConvert.DeserializeObject(jObject["Value"]?.ToString()) as JObject;
                        float detail = 1;
                        int button = 0;
                        float x = 0, y = 0;
                        float.TryParse(jObject["Detail"]?.ToString(), out detail);
                        float.TryParse(jObject["X"]?.ToString(), out x);
                        float.TryParse(jObject["Y"]?.ToString(), out y);
                        int.TryParse(jObject["Button"]?.ToString(), out button);
                        var mouseButton = ConverToMouseButtons(button);
                        if (detail == 0) detail = 1;
                        SafeInvoker.WVSafeInvoke(this, () => OnMouseUp(new MouseEventArgs(mouseButton, (int)detail, (int)x, (int)y, 1)));
                    }
                    catch
                    {

                    }
                    break;
                case "mousemove":
                    try
                    {
                        jObject = JsonConvert.DeserializeObject(jObject["Value"]?.ToString()) as JObject;
                        float detail = 1;
                        int button = 0;
                        float x = 0, y = 0;
                        float.TryParse(jObject["Detail"]?.ToString(), out detail);
                        float.TryParse(jObject["X"]?.ToString(), out x);
                        float.TryParse(jObject["Y"]?.ToString(), out y);
                        int.TryParse(jObject["Button"]?.ToString(), out button);
                        var mouseButton = ConverToMouseButtons(button);
                        if (detail == 0) detail = 1;
                        SafeInvoker.WVSafeInvoke(this, () => OnMouseMove(new MouseEventArgs(mouseButton, (int)detail, (int)x, (int)y, 1)));
                    }
                    catch
                    {

                    }
                    break;
                // Context menu messages are consumed without raising any event.
                case "contextmenu":
                    break;
                default:
                    // A missing Value is reported as an empty string.
                    var value = jObject["Value"]?.ToString();
                    if (value == null) value = "";
                    OnPostMessage?.Invoke(this, new PostMessageEventArgs(key, value));
                    break;


            }

        }

        private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            FireRequestSource(e.Request.Uri);
        }

        private void CoreWebView2_WebResourceResponseReceived(object? sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            // Headers are copied only when someone is subscribed.
            if (OnRequestResponseSource != null)
            {
                RequestEventArgs args = new();
                args.Uri = e.Request.Uri;
                List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
                foreach (var header in e.Request.Headers)
                {
                    headers.Add(new KeyValuePair<string, string>(header.Key, header.Value));
                }
                args.RequestHeaders = headers;
                // -1 stands for no response object.
                args.StatusCode = e.Response?.StatusCode ?? -1;
                headers = new List<KeyValuePair<string, string>>();
                // If Response or Headers is null, the lifted comparison is false and the response
                // header list stays empty.
                if (e.Response?.Headers?.Count() > 0)
                {
                    foreach (var header in e.Response.Headers)
                    {
                        headers.Add(new KeyValuePair<string, string>(header.Key, header.Value));
                    }
                }
                args.ResponseHeaders = headers;

                args.Content = null;

                OnRequestResponseSource?.Invoke(this, args);
            }
        }

        private void CoreWebView2_DocumentTitleChanged(object? sender, object e)
        {
            string title = "";
            // The title is read and OnTitleChanged is raised through SafeInvoker; the same
            // captured title is then used for Text.
            SafeInvoker.WVSafeInvoke(this, () => { title = browser?.CoreWebView2?.DocumentTitle; OnTitleChanged?.Invoke(this, title); });

            if (!string.IsNullOrEmpty(Fixed)) return;
            SafeInvoker.WVSafeInvoke(this, () => this.Text = title);
        }

        private void Browser_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Raised for failed initialization as well, because e.IsSuccess is not checked.
            OnInitialization?.Invoke(this, e);              
        }

        private void Browser_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // A failed navigation reports the error status name, such as Timeout, as the exception
            // message and skips LoadUrlEnd.
            if (!e.IsSuccess)
            {
                LoadUrlError?.Invoke(this, new Exception(e.WebErrorStatus.ToString()));
                return;
            }
            LoadUrlEnd?.Invoke(this, this.Uri);
        }

        private void Browser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            LoadUrlStart?.Invoke(this, this.Uri);
        }

        /// <summary>
        /// These members are callable right after construction because browser is assigned
        /// synchronously at the start of CreateBrowser, even though the engine may not be ready
        /// yet.
        /// </summary>
        public override void BindFunction(string funcName, string objName, bool hasReturn = false, string objMethodName = null)
        {
            browser.BindFunction(funcName, objName, hasReturn, objMethodName);
        }

        public override void FireRequestSource(string url)
        {
            OnRequestSource?.Invoke(this, url);
        }

        public override void RegisterObj(string objName, object obj)
        {
            browser.RegisterObj(objName, obj);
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

        public override void UnRegisterObj(string objName)
        {
            browser.UnRegisterObj(objName);
        }

        /// <summary>
        /// The base class handles the message first. Then a WM_COPYDATA payload is copied out of
        /// the sender's buffer, and a zero length is ignored.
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
                        COPYDATASTRUCT copyData =
                            (COPYDATASTRUCT)
                            Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));

                        if (copyData.Length > 0)
                        {
                            byte[] data = new byte[copyData.Length];
                            Marshal.Copy(copyData.pData, data, 0, copyData.Length);
                            // Encoding.Default depends on the runtime and system settings, so the
                            // sender must encode the text to match.
                            string content = System.Text.Encoding.Default.GetString(data);//接收的信息

                            CopyDataEvent?.Invoke(this, new CopyDataEventArgs() { Content = content });
                        }
                        break;
                    }
            }
        }

        public override Task<bool> SetProxy(string address)
        {
            // Always false: the proxy can only be chosen through the constructor flag.
            return Task.FromResult<bool>(false);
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
        /// <summary>
        /// Both calls do nothing when browser is null.
        /// </summary>
        public void DisableRefresh()
        {
            browser?.DisableRefresh();
        }
        public void DisableDebug()
        {
            browser?.DisableDebug();
        }
    }
}
