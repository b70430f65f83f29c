using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI的描边样式.
    /// </summary>
    public class GDIStrokeStyle : GraphicsStrokeStyleResource
    {
    }
}
