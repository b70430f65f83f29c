/*
 * Abstract drawing target that compositions call into. Subclasses create render targets and
 * implement Begin/End pairs for rendering to a surface and for composing onto a render target.
 * They also implement drawing primitives that each take a properties object. SyncRoot is a public
 * per-context lock object for callers to share.
 */
using Microsoft.VisualBasic;
using System.Drawing.Imaging;

namespace GraphicsEngine
{
    public abstract class GraphicsContext : GraphicsBase
    {
        protected GraphicsDevice m_Device;
        public object SyncRoot;
        public GraphicsContext(GraphicsDevice dev)
        {
            SyncRoot = new object();
            m_Device = dev;
        }

        public abstract GraphicsRenderTarget CreateRenderTarget(GraphicsRenderTargetProperties props);

        public abstract void BeginRender(GraphicsSurface s);
        public abstract void EndRender();

        public abstract void BeginCompose(GraphicsRenderTarget rt);
        public abstract void EndCompose();

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void Flush()
        {
        }

        public abstract void Clear(GraphicsSurface s, ColorF c);
        public abstract void CopySurface(GraphicsSurface src, GraphicsSurface dst);
        public abstract void DrawBitmap(GraphicsBitmapProperties props);
        public abstract void DrawText(GraphicsText t, float x, float y);
        public abstract void DrawRectangle(GraphicsRectangleProperties props);
        public abstract void FillRectangle(GraphicsRectangleProperties props);
        public abstract void DrawModel(GraphicsModelProperties props);
        public abstract void DrawEllipse(GraphicsEllipseProperties props);
        public abstract void FillEllipse(GraphicsEllipseProperties props);
        public abstract void DrawLine(GraphicsLineProperties props);
        public abstract void DrawEffect(GraphicsDrawEffectProperties props);
        public abstract void DrawFillShape(GraphicsDrawShapeProperties props);
    }
}
