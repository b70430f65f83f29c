// Stand-in for the Miniblink browser control (a renderer, not served). It draws no page and runs no
// script: loading a URL raises the navigation, load and response events in the order the browser
// does, and the methods given to RegisterNetFunc are kept so a call from the page side
// (CallNetFunc) reaches them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Miniblink
{
    public class MiniblinkBrowser : Control
    {
        readonly Dictionary<string, KeyValuePair<object, MethodInfo>> netFuncs = new Dictionary<string, KeyValuePair<object, MethodInfo>>();
        // The response to a load comes a moment later, from the message loop, as over a network.
        readonly Timer response = new Timer { Interval = 300 };
        string pendingUri;

        public event EventHandler<NetResponseEventArgs> NetResponse;
        public event EventHandler<LoadUrlBeginEventArgs> LoadUrlBegin;
        public event EventHandler UrlChanged;
        public event EventHandler DocumentReady;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<NavigateEventArgs> NavigateBefore;

        public MiniblinkBrowser()
        {
            response.Tick += (s, e) => Load();
        }

        public bool FireDropFile { get; set; }

        /// <summary>The loaded page's title; a page drawn by nobody has none, so it reads as its URL.</summary>
        public string DocumentTitle { get; private set; }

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
            Url = uri;
            DocumentTitle = uri;
            NetResponse?.Invoke(this, new NetResponseEventArgs { Url = uri });
            var end = new LoadUrlEndArgs { Url = uri };
            foreach (var watcher in begin.EndWatchers)
            {
                watcher(end);
            }
            UrlChanged?.Invoke(this, EventArgs.Empty);
            DocumentReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Keeps obj's [NetFunc] methods as page functions named after them (a later one replaces an earlier).</summary>
        public void RegisterNetFunc(object obj)
        {
            foreach (var method in obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.GetCustomAttributes(typeof(NetFuncAttribute), true).Any())
                {
                    netFuncs[method.Name] = new KeyValuePair<object, MethodInfo>(obj, method);
                }
            }
        }

        /// <summary>The page side: calls the page function name with args, as a script would.</summary>
        public object CallNetFunc(string name, params object[] args)
        {
            if (!netFuncs.TryGetValue(name, out var func))
            {
                throw new MissingMethodException("no page function " + name);
            }
            return func.Value.Invoke(func.Key, args);
        }

        /// <summary>No script engine: the script is not run.</summary>
        public void RunJs(string js)
        {
        }

        /// <summary>No script engine: no function answers, as an undefined one would.</summary>
        public object CallJsFunc(string name, object[] args)
        {
            return null;
        }

        /// <summary>Nothing is fetched over the network, so the proxy is not used.</summary>
        public void SetProxy(WKEProxy proxy)
        {
        }
    }
}
