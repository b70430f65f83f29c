/*
 * A frame built with zero for both GraphicsFrame constructor arguments.
 */
namespace GraphicsEngine
{
    public class NullFrame : GraphicsFrame
    {
        public NullFrame() : base(0, 0)
        {
        }
    }
}
