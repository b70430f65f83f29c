using System;
using System.Collections.Generic;

namespace NortaRix.WebView.WV2
{
    /// <summary>
    /// One resource's request and response as BrowserControl.OnRequestResponseSource reports it; the host
    /// process sends it to the main program as JSON ("RequestResponseSource").
    /// </summary>
    public class RequestEventArgs : EventArgs
    {
        public string Uri { get; set; }
        public List<KeyValuePair<string, string>> RequestHeaders { get; set; }
        public int StatusCode { get; set; }
        public List<KeyValuePair<string, string>> ResponseHeaders { get; set; }
        public string Content { get; set; }
    }
}
