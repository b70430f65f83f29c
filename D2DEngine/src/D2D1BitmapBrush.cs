using SharpDX;
using SharpDX.Direct2D1;

namespace D2DEngine;

public class D2D1BitmapBrush : D2D1Brush
{
    private D2D1Bitmap m_Bitmap;

    public D2D1BitmapBrush(global::SharpDX.Direct2D1.Brush b, GraphicsEngine.GraphicsBrushProperties props, D2D1Bitmap bmp)
        : base(b, props)
    {
        m_Bitmap = bmp;
    }

    /// <summary>
    /// Modes other than Original stretch the bitmap to the given size, so a 64-wide bitmap at width 128
    /// scales by 2. Original applies BitmapScale, or unit scale when it is zero. Offset is a fraction
    /// of the size added to x and y.
    /// </summary>
    public override void Resize(float x, float y, float width, float height)
    {
        Matrix3x2 identity = Matrix3x2.Identity;
        if (m_Bitmap != null)
        {
            if (m_Properties.BitmapSizeMode != GraphicsEngine.GraphicsSizeMode.Original)
            {
                identity.M11 = width / m_Bitmap.Size.Width;
                identity.M22 = height / m_Bitmap.Size.Height;
            }
            else if (m_Properties.BitmapScale != GraphicsEngine.GraphicsVector2.Zero)
            {
                identity.M11 = m_Properties.BitmapScale.X;
                identity.M22 = m_Properties.BitmapScale.Y;
            }
            identity.M31 = x + m_Properties.Offset.X * width;
            identity.M32 = y + m_Properties.Offset.Y * height;
        }
        m_Brush.Transform = identity;
    }
}
