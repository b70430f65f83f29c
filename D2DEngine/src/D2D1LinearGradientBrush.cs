/*
 * Maps a linear gradient's start and end points, given as fractions of a box, onto a box's actual
 * position and size.
 */
using D2D=SharpDX.Direct2D1;
using GraphicsEngine;

namespace D2DEngine
{
    public class D2D1LinearGradientBrush:D2D1Brush
    {
        public D2D1LinearGradientBrush(D2D.Brush b, GraphicsBrushProperties props) : base(b, props)
        {
        }
        public override void Resize(float x,float y,float width, float height)
        {
            SharpDX.Mathematics.Interop.RawVector2 start = new SharpDX.Mathematics.Interop.RawVector2();
            // Example: StartPoint (0, 0.5) and EndPoint (1, 0.5) on a box at (10, 20) sized 100×40
            // give a line from (10, 40) to (110, 40).
            start.X = m_Properties.StartPoint.X * width;
            start.Y = m_Properties.StartPoint.Y * height;
            SharpDX.Mathematics.Interop.RawVector2 end = new SharpDX.Mathematics.Interop.RawVector2();
            end.X = m_Properties.EndPoint.X * width;
            end.Y = m_Properties.EndPoint.Y * height;
            start.X += x;
            start.Y += y;
            end.X += x;
            end.Y += y;
            // The points are set only if the wrapped brush is a LinearGradientBrush;
            // SetDefaultOffset runs either way.
            D2D.LinearGradientBrush br = m_Brush as D2D.LinearGradientBrush;
            if (br != null)
            {
                br.StartPoint = start;
                br.EndPoint = end;
            }
            SetDefaultOffset(width, height);
        }
    }
}
