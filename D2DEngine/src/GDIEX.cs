/*
 * Builds a closed rounded-rectangle outline from four edges and four elliptical corner arcs, each
 * arc's box being twice the radius on each axis. The fill and draw helpers create that path, use
 * it on the given Graphics and dispose it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace D2DEngine
{
    /// <summary>
    /// GDI拓展.
    /// </summary>
    public class GDIEX
    {
        /// <summary>
        /// 创建路径.
        /// </summary>
        /// <param name="r">矩形.</param>
        /// <param name="radius">半径.</param>
        /// <returns>圆角矩形路径.</returns>
        public static GraphicsPath CreatePath(RectangleF r, PointF radius)
        {
            GraphicsPath path = new GraphicsPath();
            // The top edge starts one X-radius in from the left. Within a figure, GraphicsPath
            // joins each new segment to the end of the previous one with a straight line.
            path.AddLine(r.X + radius.X, r.Y, r.X + r.Width - radius.X * 2, r.Y);
            // Top-right corner, from 270° sweeping 90°: for r = (0, 0, 100, 50) and radius (10,
            // 5), the arc box is (80, 0, 20, 10).
            path.AddArc(r.X + r.Width - radius.X * 2, r.Y, radius.X * 2, radius.Y * 2, 270, 90);
            path.AddLine(r.X + r.Width, r.Y + radius.Y, r.X + r.Width, r.Y + r.Height - radius.Y * 2);
            path.AddArc(r.X + r.Width - radius.X * 2, r.Y + r.Height - radius.Y * 2, radius.X * 2, radius.Y * 2, 0, 90);
            path.AddLine(r.X + r.Width - radius.X * 2, r.Y + r.Height, r.X + radius.X, r.Y + r.Height);
            path.AddArc(r.X, r.Y + r.Height - radius.Y * 2, radius.X * 2, radius.Y * 2, 90, 90);
            path.AddLine(r.X, r.Y + r.Height - radius.Y * 2, r.X, r.Y + radius.Y);
            path.AddArc(r.X, r.Y, radius.X * 2, radius.Y * 2, 180, 90);
            // CloseFigure joins the end of the last arc back to the start of the top edge.
            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// 填充圆角矩形.
        /// </summary>
        /// <param name="g">图形.</param>
        /// <param name="b">画刷.</param>
        /// <param name="r">矩形.</param>
        /// <param name="radius">半径.</param>
        public static void FillRoundedRectangle(Graphics g, Brush b, RectangleF r, PointF radius)
        {
            // The path is disposed as soon as the fill is done.
            using (GraphicsPath path = CreatePath(r, radius))
            {
                g.FillPath(b, path);
            }
        }

        /// <summary>
        /// 绘制圆角矩形.
        /// </summary>
        /// <param name="g">图形.</param>
        /// <param name="p">画笔.</param>
        /// <param name="r">矩形.</param>
        /// <param name="radius">半径.</param>
        public static void DrawRoundedRectangle(Graphics g, Pen p, RectangleF r, PointF radius)
        {
            using (GraphicsPath path = CreatePath(r, radius))
            {
                g.DrawPath(p, path);
            }
        }

    }
}
