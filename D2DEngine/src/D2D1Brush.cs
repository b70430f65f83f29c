/*
 * Base engine brush that wraps a Direct2D brush and releases it on disposal.
 */
using GraphicsEngine;
using SharpDX;
using SharpDX.Direct2D1;

namespace D2DEngine;

public class D2D1Brush : GraphicsBrushResource
{
    protected global::SharpDX.Direct2D1.Brush m_Brush;

    public global::SharpDX.Direct2D1.Brush Brush => m_Brush;

    public D2D1Brush(global::SharpDX.Direct2D1.Brush brush, GraphicsBrushProperties props)
        : base(props)
    {
        m_Brush = null;
        m_Brush = brush;
    }

    protected override void DisposeInternal()
    {
        if (m_Brush != null)
        {
            ((DisposeBase)(object)m_Brush)?.Dispose();
            m_Brush = null;
        }
        base.DisposeInternal();
    }

    /// <summary>
    /// Does nothing here, so a plain brush keeps its current transform; subclasses override it to
    /// fit their content to the shape being painted.
    /// </summary>
    public virtual void Resize(float x, float y, float width, float height)
    {
    }

    /// <summary>
    /// Replaces any scale with an identity transform and moves the brush by Offset as a fraction of
    /// the size, e.g. Offset 0.5 at width 200 gives 100.
    /// </summary>
    protected void SetDefaultOffset(float width, float height)
    {
        Matrix3x2 identity = Matrix3x2.Identity;
        identity.M31 = m_Properties.Offset.X * width;
        identity.M32 = m_Properties.Offset.Y * height;
        m_Brush.Transform = identity;
    }
}
