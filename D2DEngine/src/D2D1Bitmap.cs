/*
 * Wraps a Direct2D surface as an engine bitmap resource and disposes that surface with itself only
 * when created with ownership, so a shared surface outlives this wrapper.
 */
using GraphicsEngine;
using SharpDX.Direct2D1;

namespace D2DEngine;

public class D2D1Bitmap : GraphicsBitmapResource
{
    private D2D1Surface m_Bitmap;

    private bool m_TakeOwnership;

    internal global::SharpDX.Direct2D1.Bitmap1 Bitmap => m_Bitmap.Bitmap;

    public D2D1Bitmap(GraphicsSize sz, string src, D2D1Surface s, bool bTakeOwnership)
        : base(sz, src)
    {
        m_TakeOwnership = false;
        m_Bitmap = s;
        m_TakeOwnership = bTakeOwnership;
    }

    protected override void DisposeInternal()
    {
        // Without ownership the surface stays with its owner.
        if (m_TakeOwnership && m_Bitmap != null)
        {
            ((GraphicsBase)m_Bitmap).Dispose();
            m_Bitmap = null;
        }
        base.DisposeInternal();
    }
}
