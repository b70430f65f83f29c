// Stand-in for Microsoft.Web.WebView2.Core.CoreWebView2 (a browser these machines lack). Navigation fetches the
// document (file, http, about:blank) and reports it through the navigation and resource events; nothing is rendered
// and the page's own scripts do not run. Scripts added for new documents and scripts executed run in Jint against
// window, document (title, addEventListener) and chrome.webview (postMessage, hostObjects). Events are raised on the
// thread that created the core (the UI thread), as WebView2 does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jint;
using Jint.Runtime.Interop;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly SynchronizationContext context;
        private readonly IntPtr parentWindow;
        private readonly List<string> documentScripts = new List<string>();
        private readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();
        private readonly List<KeyValuePair<Regex, CoreWebView2WebResourceContext>> filters = new List<KeyValuePair<Regex, CoreWebView2WebResourceContext>>();
        private ulong navigationId;
        private Engine engine;
        private bool closed;

        internal CoreWebView2(CoreWebView2Environment environment, IntPtr parentWindow)
        {
            Environment = environment;
            this.parentWindow = parentWindow;
            context = SynchronizationContext.Current;
            NewDocument("");
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = "";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;

        private void Post(Action action)
        {
            if (context == null)
            {
                Task.Run(action);
            }
            else
            {
                context.Post(_ => { if (!closed) action(); }, null);
            }
        }

        internal void Close()
        {
            closed = true;
        }

        public void Navigate(string uri)
        {
            var id = ++navigationId;
            Post(() =>
            {
                var starting = new CoreWebView2NavigationStartingEventArgs(uri);
                NavigationStarting?.Invoke(this, starting);
                if (starting.Cancel)
                {
                    NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled));
                    return;
                }
                var request = new CoreWebView2WebResourceRequest(uri);
                request.Headers.items.Add(new KeyValuePair<string, string>("Accept", "text/html,*/*"));
                // Only the document request is raised through WebResourceRequested here, and its
                // handler cannot supply a response: the fetch below goes ahead either way. In
                // WebView2 the event covers every matching resource, and setting the event's
                // Response replaces the network load.
                if (Matches(uri, CoreWebView2WebResourceContext.Document))
                {
                    WebResourceRequested?.Invoke(this, new CoreWebView2WebResourceRequestedEventArgs(request));
                }
                Task.Run(() => Fetch(request)).ContinueWith(t => Post(() => Loaded(id, request, t.Result)));
            });
        }

        private sealed class FetchResult
        {
            public CoreWebView2WebResourceResponseView Response;
            public string Body;
            public CoreWebView2WebErrorStatus Error;
        }

        private static FetchResult Fetch(CoreWebView2WebResourceRequest request)
        {
            var result = new FetchResult();
            if (request.Uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                result.Body = "";
                return result;
            }
            WebResponse response = null;
            try
            {
                var web = WebRequest.Create(request.Uri);
                foreach (var header in request.Headers)
                {
                    if (web is HttpWebRequest http && header.Key == "Accept") http.Accept = header.Value;
                }
                try
                {
                    response = web.GetResponse();
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    response = ex.Response;
                }
                var status = response is HttpWebResponse h ? (int)h.StatusCode : 200;
                result.Response = new CoreWebView2WebResourceResponseView(status);
                foreach (string key in response.Headers.AllKeys)
                {
                    result.Response.Headers.items.Add(new KeyValuePair<string, string>(key, response.Headers[key]));
                }
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    result.Body = reader.ReadToEnd();
                }
                if (status >= 400)
                {
                    result.Error = CoreWebView2WebErrorStatus.Unknown;
                    result.Body = null;
                }
            }
            catch (WebException ex)
            {
                result.Error = ex.Status == WebExceptionStatus.NameResolutionFailure ? CoreWebView2WebErrorStatus.HostNameNotResolved
                    : ex.Status == WebExceptionStatus.Timeout ? CoreWebView2WebErrorStatus.Timeout
                    : ex.Status == WebExceptionStatus.ConnectFailure ? CoreWebView2WebErrorStatus.CannotConnect
                    : CoreWebView2WebErrorStatus.UnexpectedError;
            }
            catch (Exception)
            {
                result.Error = CoreWebView2WebErrorStatus.UnexpectedError;
            }
            finally
            {
                response?.Close();
            }
            return result;
        }

        private void Loaded(ulong id, CoreWebView2WebResourceRequest request, FetchResult result)
        {
            if (result.Response != null)
            {
                WebResourceResponseReceived?.Invoke(this, new CoreWebView2WebResourceResponseReceivedEventArgs(request, result.Response));
            }
            if (id != navigationId)
            {
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, CoreWebView2WebErrorStatus.OperationCanceled));
                return;
            }
            if (result.Body == null)
            {
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false, result.Error));
                return;
            }
            Source = request.Uri;
            var title = Regex.Match(result.Body, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            NewDocument(title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : "");
            foreach (var script in documentScripts.ToList())
            {
                Run(script);
            }
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true, CoreWebView2WebErrorStatus.Unknown));
        }

        private void NewDocument(string title)
        {
            engine = new Engine(o => o.SetTypeResolver(new TypeResolver { MemberNameComparer = StringComparer.OrdinalIgnoreCase }).CatchClrExceptions());
            engine.SetValue("__postMessage", new Action<string>(json => Post(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json)))));
            engine.SetValue("__title", title);
            // document is a plain object, so a script that sets document.title leaves
            // DocumentTitle unchanged and raises no DocumentTitleChanged, unlike WebView2, which
            // follows the page's title. No code in this class calls the stored listeners.
            engine.Execute(@"var window = this;
                var document = { title: __title, listeners: [], addEventListener: function (type, listener) { this.listeners.push({ type: type, listener: listener }); } };
                var chrome = { webview: { hostObjects: {}, postMessage: function (message) { __postMessage(JSON.stringify(message)); } } };");
            foreach (var host in hostObjects)
            {
                SetHostObject(host.Key, host.Value);
            }
            if (DocumentTitle != title)
            {
                DocumentTitle = title;
                DocumentTitleChanged?.Invoke(this, null);
            }
        }

        private void SetHostObject(string name, object value)
        {
            engine.SetValue("__name", name);
            engine.SetValue("__object", value);
            engine.Execute("chrome.webview.hostObjects[__name] = __object;");
        }

        /// <summary>Runs a script in the current document; its result as JSON ("null" for none or an error).</summary>
        private string Run(string script)
        {
            try
            {
                engine.SetValue("__result", engine.Evaluate(script));
                var json = engine.Evaluate("JSON.stringify(__result)");
                return json.IsString() ? json.AsString() : "null";
            }
            catch (Exception)
            {
                return "null";
            }
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            var done = new TaskCompletionSource<string>();
            Post(() => done.SetResult(Run(javaScript)));
            return done.Task;
        }

        /// <summary>The script runs in every document created from now on; the result is its id.</summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            documentScripts.Add(javaScript);
            return Task.FromResult(documentScripts.Count.ToString());
        }

        /// <summary>
        /// Script gets the .NET object itself through Jint, with member names matched ignoring case
        /// and calls made synchronously. WebView2 instead exposes hostObjects entries as
        /// asynchronous proxies whose calls return promises.
        /// </summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            hostObjects[name] = rawObject;
            SetHostObject(name, rawObject);
        }

        public void RemoveHostObjectFromScript(string name)
        {
            hostObjects.Remove(name);
            engine.SetValue("__name", name);
            engine.Execute("delete chrome.webview.hostObjects[__name];");
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext ResourceContext)
        {
            var pattern = "^" + Regex.Escape(uri).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            filters.Add(new KeyValuePair<Regex, CoreWebView2WebResourceContext>(new Regex(pattern, RegexOptions.IgnoreCase), ResourceContext));
        }

        private bool Matches(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            return filters.Any(f => (f.Value == CoreWebView2WebResourceContext.All || f.Value == resourceContext) && f.Key.IsMatch(uri));
        }

        /// <summary>There are no developer tools to open.</summary>
        public void OpenDevToolsWindow()
        {
        }

        /// <summary>Draws the browser's window (nothing is rendered into it) into the stream.</summary>
        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            var control = Control.FromHandle(parentWindow);
            var width = Math.Max(1, control?.Width ?? 1);
            var height = Math.Max(1, control?.Height ?? 1);
            using (var bitmap = new Bitmap(width, height))
            {
                control?.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
                bitmap.Save(imageStream, imageFormat == CoreWebView2CapturePreviewImageFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
            }
            return Task.FromResult(0);
        }
    }
}
