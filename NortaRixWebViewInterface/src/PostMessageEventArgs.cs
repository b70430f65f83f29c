/*
 * Payload for OnPostMessage that pairs a message key with its text content; the constructor sets
 * both, and both stay settable.
 */
namespace NortaRix.WebView.Interface
{
    public sealed class PostMessageEventArgs : EventArgs
    {
        public PostMessageEventArgs(string key, string content)
        {
            Key = key;
            Content = content;
        }
        public string Key { get; set; }
        public string Content { get; set; }
    }
}
