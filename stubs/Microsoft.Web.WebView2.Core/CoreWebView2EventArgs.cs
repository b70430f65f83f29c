// Stand-in for Microsoft.Web.WebView2.Core: the event arguments and the request/response views the stand-in raises.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public CoreWebView2InitializationCompletedEventArgs(Exception ex = null)
        {
            InitializationException = ex;
        }

        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus status)
        {
            IsSuccess = isSuccess;
            WebErrorStatus = status;
        }

        public bool IsSuccess { get; }
        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json)
        {
            WebMessageAsJson = json;
        }

        public string WebMessageAsJson { get; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request)
        {
            Request = request;
        }

        public CoreWebView2WebResourceRequest Request { get; }
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceResponseReceivedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response)
        {
            Request = request;
            Response = response;
        }

        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponseView Response { get; }
    }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The Uri is read-only here, whereas WebView2 lets a handler set it; this request also has
        /// no Method or Content.
        /// </summary>
        public string Uri { get; }
        public CoreWebView2HttpRequestHeaders Headers { get; } = new CoreWebView2HttpRequestHeaders();
    }

    public class CoreWebView2WebResourceResponseView
    {
        internal CoreWebView2WebResourceResponseView(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
        public CoreWebView2HttpResponseHeaders Headers { get; } = new CoreWebView2HttpResponseHeaders();
    }

    public class CoreWebView2HttpRequestHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// There is no SetHeader, GetHeader or RemoveHeader, so a handler can read these headers
        /// but cannot change them as it can in WebView2.
        /// </summary>
        internal readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public CoreWebView2HttpHeadersCollectionIterator GetEnumerator() => new CoreWebView2HttpHeadersCollectionIterator(items);
        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2HttpResponseHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        internal readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public CoreWebView2HttpHeadersCollectionIterator GetEnumerator() => new CoreWebView2HttpHeadersCollectionIterator(items);
        IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2HttpHeadersCollectionIterator : IEnumerator<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> items;
        private int index = -1;

        internal CoreWebView2HttpHeadersCollectionIterator(List<KeyValuePair<string, string>> items)
        {
            this.items = items;
        }

        public KeyValuePair<string, string> Current => items[index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
        public void Dispose() { }
    }
}
