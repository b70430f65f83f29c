/*
 * Plain data returned by IBrowserEvent.GetCreateData, holding the page uri, colour, size, two
 * titles, style and two flags.
 */
namespace NortaRix.WebView.RPC
{
    public class CreateBrowserData
    {
        public string uri;
        public int color;
        public int width;
        public int height;
        public string title;
        public string fixedTitle;
        public int style;
        public bool existInitScript;
        public bool enableDevTools;
    }
}
