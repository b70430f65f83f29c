/*
 * Surface that only forwards its properties to the base surface.
 */
namespace GraphicsEngine
{
    public class DummySurface : GraphicsSurface
    {
        public DummySurface(GraphicsSurfaceProperties props) : base(props)
        {
        }
    }
}
