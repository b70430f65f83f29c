/*
 * Wraps a list of script strings; the field stays null unless assigned.
 */
using System.Collections.Generic;
namespace NortaRix.WebView.RPC
{
    public class InitScript
    {
        public List<string> scripts;
    }
}
