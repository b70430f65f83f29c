namespace NortaRix.WebView.WV2
{
    /// <summary>
    /// The string.Split(string) form that net48 lacks (NortaRixWebView2.LoadUri splits a file URI at "?").
    /// </summary>
    internal static class StringExt
    {
        public static string[] Split(this string s, string separator)
        {
            return s.Split(new[] { separator }, System.StringSplitOptions.None);
        }
    }
}
