/*
 * Event data carrying a RenderTargetBitmap and a stride value, both fixed by the constructor
 * because their setters are private.
 */
using System;
using System.Windows.Media.Imaging;

namespace NortaRix.WPFTitleRender
{
    public class RenderEventArgs : EventArgs
    {
        public int Stride { get; private set; }
        public RenderTargetBitmap RTBimap { get; private set; }
        public RenderEventArgs(int stride, RenderTargetBitmap rTBimap)
        {
            Stride = stride;
            RTBimap = rTBimap;
        }
    }
}
