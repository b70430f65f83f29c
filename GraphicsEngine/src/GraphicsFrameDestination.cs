/*
 * Destination that hands out frames through GetNextFrame and takes them back through ReturnFrame.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsFrameDestination : GraphicsDestination
    {
        public abstract GraphicsFrame GetNextFrame();
        public abstract void ReturnFrame(GraphicsFrame s);


        public GraphicsFrameDestination(GraphicsDevice dev)
            : base(dev)
        {
        }
    }
}
