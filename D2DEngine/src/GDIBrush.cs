/*
 * Builds System.Drawing brushes from brush properties. Linear gradients are laid over the target
 * rectangle, bitmaps become texture brushes, and every other type becomes a solid color. Each call
 * creates a new brush for the caller to use and dispose, and it returns null when the properties
 * cannot produce one.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using GraphicsEngine;

namespace D2DEngine
{
    public class GDIBrush : GraphicsBrushResource
    {
        public GDIBrush(GraphicsBrushProperties p) : base(p)
        {
        }

        /// <summary>
        /// Start and end points are scaled as fractions of the given size, so (0.5, 1) on 200x100
        /// gives (100, 100); x and y move the brush to the shape's top-left corner.
        /// </summary>
        public Brush? CreateBrush(float width, float height, float x = 0, float y = 0)
        {
            Brush? b = null;
            switch (m_Properties.Type)
            {
                case GraphicsBrushType.LinearGradient:
                    {
                        var spt = new PointF(x + m_Properties.StartPoint.X * width, y + m_Properties.StartPoint.Y * height);
                        var ept = new PointF(x + m_Properties.EndPoint.X * width, y + m_Properties.EndPoint.Y * height);

                        // Only two-stop gradients become a brush. With no stops or any other
                        // count, null is returned.
                        if (m_Properties.Stops != null && m_Properties.Stops.Length == 2)
                        {
                            b = new LinearGradientBrush(spt, ept,
                                            GDIHelper.ToColor(m_Properties.Stops[0].Color),
                                            GDIHelper.ToColor(m_Properties.Stops[1].Color));
                        }
                    }
                    break;
                case GraphicsBrushType.Bitmap:
                    {
                        // The bitmap resource must be a GDIBitmap for this cast. A null resource
                        // gives a null brush.
                        var bmp = (GDIBitmap)m_Properties.Bitmap.GetResource();
                        if (bmp != null)
                        {
                            var tb = new TextureBrush(bmp.Bitmap);
                            // Moving the texture to (x, y) starts the tiling at the shape's corner
                            // instead of the drawing origin.
                            tb.TranslateTransform(x, y);
                            b = tb;
                        }
                    }
                    break;
                // Solid brushes and any other brush type use the single Color.
                default:
                    b = new SolidBrush(GDIHelper.ToColor(m_Properties.Color));
                    break;
            }
            return b;
        }
    }
}
