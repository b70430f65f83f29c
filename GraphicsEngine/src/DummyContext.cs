/*
 * Implements a graphics context whose render, compose, clear, copy and draw overrides do nothing,
 * so code can run against a DummyDevice without producing output. CreateRenderTarget is the only
 * member that builds an object.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// Context whose drawing calls all do nothing; render targets are placeholder surfaces.
    /// </summary>
    public class DummyContext : GraphicsContext
    {
        /// <summary>
        /// Accepts only a DummyDevice and hands it to the base context; this class keeps no state
        /// of its own.
        /// </summary>
        public DummyContext(DummyDevice dev) : base(dev)
        {
        }

        /// <summary>
        /// The Begin and End overrides are empty, so this class enforces no call order between
        /// them.
        /// </summary>
        public override void BeginRender(GraphicsSurface s)
        {
        }

        public override void EndRender()
        {
        }

        public override void BeginCompose(GraphicsRenderTarget rt)
        {
        }

        public override void EndCompose()
        {
        }

        public override void Clear(GraphicsSurface s, ColorF c)
        {
        }

        public override void CopySurface(GraphicsSurface src, GraphicsSurface dst)
        {
        }

        /// <summary>
        /// Drawing overrides never read their property arguments, so null props raise nothing here.
        /// </summary>
        public override void DrawBitmap(GraphicsBitmapProperties props)
        {
        }

        public override void DrawText(GraphicsText t, float x, float y)
        {
        }

        public override void DrawRectangle(GraphicsRectangleProperties props)
        {
        }

        public override void FillRectangle(GraphicsRectangleProperties props)
        {
        }

        public override void DrawModel(GraphicsModelProperties props)
        {
        }

        public override void DrawEllipse(GraphicsEllipseProperties props)
        {
        }

        public override void FillEllipse(GraphicsEllipseProperties props)
        {
        }

        public override void DrawLine(GraphicsLineProperties props)
        {
        }

        public override void DrawEffect(GraphicsDrawEffectProperties props)
        {
        }

        public override void DrawFillShape(GraphicsDrawShapeProperties props)
        {
        }

        /// <summary>
        /// Always null; no render target exists in this context.
        /// </summary>
        public override GraphicsRenderTarget CreateRenderTarget(GraphicsRenderTargetProperties props)
        {
            // Builds a new render target over a DummySurface made from props, carrying
            // props.Quality and props.AlphaType; a null props makes this throw.
            return new GraphicsRenderTarget(new DummySurface(GraphicsSurfaceProperties.Create(props)), props.Quality, props.AlphaType);
        }
    }
}
