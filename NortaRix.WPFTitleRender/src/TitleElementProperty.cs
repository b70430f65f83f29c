/*
 * Associates an element string with a string-keyed dictionary, which stays null until assigned,
 * and an AnimationPropertyType2 value.
 */
using System.Collections.Generic;

namespace NortaRix.WPFTitleRender
{
    public class TitleElementProperty
    {
        public string element { get; set; }
        public Dictionary<string, string> properties { get; set; }
        public AnimationPropertyType2 type { get; set; }
    }
}
