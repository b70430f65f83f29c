// Stand-in for the Miniblink browser control (a renderer, not served). It draws no page. Loading a URL
// fetches it (file or http, http through the proxy given to SetProxy), follows redirects with one
// NetResponse per response, then makes the page: DocumentTitle from its <title>, and its inline
// scripts run in a Jint engine of the page's own, where each method given to RegisterNetFunc is a
// global function; RunJs and CallJsFunc run there. A fetch that gets no response is a failed load:
// no response, load end or ready event follows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jint;

namespace Miniblink
{
    public class MiniblinkBrowser : Control
    {
        readonly Dictionary<string, Delegate> netFuncs = new Dictionary<string, Delegate>();
        // The load is fetched a moment later, from the message loop, as over a network.
        readonly Timer response = new Timer { Interval = 300 };
        string pendingUri;
        IWebProxy webProxy;
        Engine engine;

        public event EventHandler<NetResponseEventArgs> NetResponse;
        public event EventHandler<LoadUrlBeginEventArgs> LoadUrlBegin;
        public event EventHandler UrlChanged;
        public event EventHandler DocumentReady;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<NavigateEventArgs> NavigateBefore;

        public MiniblinkBrowser()
        {
            response.Tick += (s, e) => Load();
            NewPage();
        }

        public bool FireDropFile { get; set; }

        /// <summary>The loaded page's title.</summary>
        public string DocumentTitle { get; private set; } = "";

        /// <summary>The URL of the page loaded last.</summary>
        public string Url { get; private set; }

        /// <summary>Starts loading (a new load replaces one under way); the events come once the control has a window.</summary>
        public void LoadUri(string uri)
        {
            pendingUri = uri;
            if (IsHandleCreated)
            {
                response.Stop();
                response.Start();
            }
        }

        public void StopLoading()
        {
            pendingUri = null;
            response.Stop();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (pendingUri != null)
            {
                response.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                response.Dispose();
            }
            base.Dispose(disposing);
        }

        void Load()
        {
            response.Stop();
            var uri = pendingUri;
            pendingUri = null;
            if (uri == null || IsDisposed)
            {
                return;
            }
            NavigateBefore?.Invoke(this, new NavigateEventArgs { Type = NavigateType.Other, Url = uri });
            var begin = new LoadUrlBeginEventArgs { Url = uri };
            LoadUrlBegin?.Invoke(this, begin);
            var page = Fetch(ref uri);
            if (page == null)
            {
                return;
            }
            Url = uri;
            NewPage();
            var title = Regex.Match(page, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            DocumentTitle = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : "";
            UrlChanged?.Invoke(this, EventArgs.Empty);
            // The document has arrived; its scripts run as it is parsed, after that.
            var end = new LoadUrlEndArgs { Url = uri };
            foreach (var watcher in begin.EndWatchers)
            {
                watcher(end);
            }
            foreach (Match script in Regex.Matches(page, "<script([^>]*)>(.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                if (script.Groups[1].Value.IndexOf("src=", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    RunJs(script.Groups[2].Value);
                }
            }
            DocumentReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fetches uri and the redirects it leads to (uri becomes the last URL), raising NetResponse for each
        /// response; the last response's body, or null when one got no response or after 20 redirects.
        /// </summary>
        string Fetch(ref string uri)
        {
            for (var redirects = 0; redirects < 20; redirects++)
            {
                string body, location;
                try
                {
                    var request = WebRequest.Create(uri);
                    if (request is HttpWebRequest http)
                    {
                        http.AllowAutoRedirect = false;
                        http.Proxy = webProxy;
                    }
                    WebResponse answer;
                    try
                    {
                        answer = request.GetResponse();
                    }
                    catch (WebException ex) when (ex.Response != null)
                    {
                        answer = ex.Response;
                    }
                    using (answer)
                    using (var reader = new StreamReader(answer.GetResponseStream(), Encoding.UTF8))
                    {
                        location = answer is HttpWebResponse redirect && (int)redirect.StatusCode / 100 == 3 ? redirect.Headers["Location"] : null;
                        body = reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    return null;
                }
                NetResponse?.Invoke(this, new NetResponseEventArgs { Url = uri });
                if (location == null)
                {
                    return body;
                }
                uri = new Uri(new Uri(uri), location).AbsoluteUri;
            }
            return null;
        }

        /// <summary>A new page: a script engine of its own, whose global object is window and holds the page functions.</summary>
        void NewPage()
        {
            engine = new Engine();
            engine.Execute("var window = this;");
            foreach (var func in netFuncs)
            {
                engine.SetValue(func.Key, func.Value);
            }
        }

        /// <summary>Makes obj's [NetFunc] methods global functions named after them, in this page and the next ones (a later one replaces an earlier).</summary>
        public void RegisterNetFunc(object obj)
        {
            foreach (var method in obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.GetCustomAttributes(typeof(NetFuncAttribute), true).Any())
                {
                    var types = method.GetParameters().Select(p => p.ParameterType).Concat(new[] { method.ReturnType }).ToArray();
                    netFuncs[method.Name] = method.CreateDelegate(Expression.GetDelegateType(types), obj);
                    engine.SetValue(method.Name, netFuncs[method.Name]);
                }
            }
        }

        /// <summary>Runs js in the page; its value, or null when it fails.</summary>
        public object RunJs(string js)
        {
            try
            {
                return engine.Evaluate(js).ToObject();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Calls the page's global function name; its value, or null when it fails or there is none.</summary>
        public object CallJsFunc(string name, object[] args)
        {
            try
            {
                return engine.Invoke(name, args).ToObject();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>An HTTP proxy is used for the http fetches from now on; None fetches directly.</summary>
        public void SetProxy(WKEProxy proxy)
        {
            webProxy = proxy.Type == wkeProxyType.HTTP ? new WebProxy(proxy.HostName, proxy.Port) : null;
        }
    }
}
