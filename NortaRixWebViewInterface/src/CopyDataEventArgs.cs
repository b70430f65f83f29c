/*
 * Carries received text as Content for IWebView's CopyDataEvent handlers.
 */
namespace NortaRix.WebView.Interface
{
    public class CopyDataEventArgs : EventArgs
    {
        public string Content { get; set; }
    }
}
