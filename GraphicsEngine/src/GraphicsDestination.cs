/*
 * Abstract receiver that is handed a rendered target through FrameRendered; TimelineCompleted is
 * an optional hook that does nothing by default.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsDestination : GraphicsBase
    {
        protected GraphicsDevice m_Device;

        public GraphicsDestination(GraphicsDevice dev)
        {
            m_Device = dev;
        }

        public abstract void FrameRendered(GraphicsRenderTarget rt);

        public virtual void TimelineCompleted()
        {
        }
    }
}
