// Stand-in for the Miniblink browser library (not served): the small types MB uses.
using System;
using System.Collections.Generic;

namespace Miniblink
{
    /// <summary>Holder of the library's native entry points; the stand-in has none.</summary>
    public static class myblink
    {
    }

    /// <summary>Marks a method the page may call as a global function of the same name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class NetFuncAttribute : Attribute
    {
    }

    public enum wkeProxyType
    {
        None,
        HTTP
    }

    public struct WKEProxy
    {
        public wkeProxyType Type { get; set; }
        public string HostName { get; set; }
        public ushort Port { get; set; }
    }

    public enum wkeConsoleLevel
    {
        Log,
        Error
    }

    public enum NavigateType
    {
        Other,
        NewWindow
    }

    /// <summary>A browser context (cookies and storage); the stand-in keeps only which one is the default.</summary>
    public class BrowserContext
    {
        public static BrowserContext Default { get; private set; }

        public void SetDefaultContext()
        {
            Default = this;
        }
    }

    public class NetResponseEventArgs : EventArgs
    {
        public string Url { get; internal set; }
    }

    public class LoadUrlEndArgs : EventArgs
    {
        public string Url { get; internal set; }
    }

    public class LoadUrlBeginEventArgs : EventArgs
    {
        internal readonly List<Action<LoadUrlEndArgs>> EndWatchers = new List<Action<LoadUrlEndArgs>>();

        public string Url { get; internal set; }

        /// <summary>Calls the action when this URL has finished loading.</summary>
        public void WatchLoadUrlEnd(Action<LoadUrlEndArgs> action)
        {
            EndWatchers.Add(action);
        }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public wkeConsoleLevel Level { get; internal set; }
        public string Message { get; internal set; }
    }

    public class NavigateEventArgs : EventArgs
    {
        public NavigateType Type { get; internal set; }
        public string Url { get; internal set; }
    }

    public class CopyDataEventArgs : EventArgs
    {
        public string Content { get; internal set; }
    }
}
