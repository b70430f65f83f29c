/*
 * Forwards each GetFormattedText call unchanged to one GraphicsEngine TitleFormatter and returns
 * its result.
 */
using GraphicsEngine;

namespace NortaRix.GTTitleRender
{
    public class GTTitleFormatter
    {
        /// <summary>
        /// Created with the wrapper and reused for every call.
        /// </summary>
        private TitleFormatter fmt = new TitleFormatter();

        public GTTitleFormatter() { }

        public string GetFormattedText(string str) {
            return fmt.GetFormattedText(str);
        }
    }
}
