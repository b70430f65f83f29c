/*
 * Maps a radial gradient's centre, origin offset and radii, given as fractions of a box, onto a
 * box's actual position and size.
 */
using D2D = SharpDX.Direct2D1;
using GraphicsEngine;

namespace D2DEngine
{
    public class D2D1RadialGradientBrush : D2D1Brush
    {
        private D2D.RadialGradientBrush m_R; 
        public D2D1RadialGradientBrush(D2D.Brush b, GraphicsBrushProperties props) : base(b, props)
        {
            // Throws InvalidCastException unless the brush is a RadialGradientBrush.
            m_R = (D2D.RadialGradientBrush)b;
        }
        public override void Resize(float x, float y,float width, float height)
        {
            SharpDX.Mathematics.Interop.RawVector2 center = new SharpDX.Mathematics.Interop.RawVector2();
            center.X = m_Properties.Center.X * width;
            center.Y = m_Properties.Center.Y * height;
            center.X += x;
            center.Y += y;
            m_R.Center = center;
            // The origin offset is relative to the centre, so it is scaled but not shifted by x
            // and y.
            center.X = m_Properties.CenterOffset.X * width;
            center.Y = m_Properties.CenterOffset.Y * height;
            m_R.GradientOriginOffset = center;
            // The radii scale with the box: Radius (0.5, 0.5) on a 200×100 box gives 100 by 50.
            center.X = m_Properties.Radius.X * width;
            center.Y = m_Properties.Radius.Y * height;
            m_R.RadiusX = center.X;
            m_R.RadiusY = center.Y;
            SetDefaultOffset(width,height);
        }

    }
}
