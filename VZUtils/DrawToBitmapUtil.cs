using System.Drawing;
using System.Drawing.Drawing2D;

namespace VZUtils
{
    /// <summary>
    /// Drawing helpers.
    /// </summary>
    public static class DrawToBitmapUtil
    {
        /// <summary>
        /// The outline of rect with the chosen corners rounded to radius (clockwise from the top
        /// left); the other corners stay square.
        /// </summary>
        public static GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int radius, bool topLeft, bool topRight, bool bottomRight, bool bottomLeft)
        {
            var path = new GraphicsPath();
            var d = radius * 2;
            if (topLeft)
                path.AddArc(rect.Left, rect.Top, d, d, 180, 90);
            else
                path.AddLine(rect.Left, rect.Top, rect.Left, rect.Top);
            if (topRight)
                path.AddArc(rect.Right - d, rect.Top, d, d, 270, 90);
            else
                path.AddLine(rect.Right, rect.Top, rect.Right, rect.Top);
            if (bottomRight)
                path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0, 90);
            else
                path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);
            if (bottomLeft)
                path.AddArc(rect.Left, rect.Bottom - d, d, d, 90, 90);
            else
                path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Bottom);
            path.CloseFigure();
            return path;
        }
    }
}
