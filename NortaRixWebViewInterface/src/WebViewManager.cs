/*
 * Process-wide registry of IWebViewHelper instances. Add appends without duplicate or null checks,
 * and Helpers returns the live list itself.
 */
namespace NortaRix.WebView.Interface
{
    public static class WebViewManager
    {
        private static List<IWebViewHelper> helpers = [];

        public static List<IWebViewHelper> Helpers => helpers;

        /// <summary>
        /// 添加新的Helper
        /// </summary>
        /// <param name="h">IWebViewHelper实例</param>
        public static void Add(IWebViewHelper h)
        {
            helpers.Add(h);
        }
    }
}
