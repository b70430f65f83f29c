/*
 * Wraps a SharpDX COM object in the engine's disposal scheme, so disposing the wrapper releases
 * the object once.
 */
using GraphicsEngine;
using SharpDX;

namespace D2DEngine;

public class COMWrapper : GraphicsBase
{
    private ComObject m_Object;

    public COMWrapper(ComObject c)
    {
        m_Object = c;
    }

    protected override void DisposeInternal()
    {
        if (m_Object != null)
        {
            ((DisposeBase)(object)m_Object).Dispose();
            m_Object = null;
        }
        base.DisposeInternal();
    }
}
