using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// The painting of one tab of a UITabControl: its index, and its bounds as the clip rectangle.
    /// </summary>
    public class IndexPaintEventArgs : PaintEventArgs
    {
        public IndexPaintEventArgs(Graphics graphics, Rectangle bounds, int index) : base(graphics, bounds)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
