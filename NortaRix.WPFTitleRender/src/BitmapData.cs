/*
 * Bundles a native pointer with stride, width and height values, without any logic.
 */
using System;

namespace NortaRix.WPFTitleRender
{
    public class BitmapData
    {
        public IntPtr Data { get; set; }
        public int stride { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
