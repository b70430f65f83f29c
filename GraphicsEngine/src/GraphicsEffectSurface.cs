/*
 * Abstract surface passed between effects, reporting its area through GetRectangle.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsEffectSurface : GraphicsBase
    {
        public abstract GraphicsRectangleF GetRectangle();
    }
}
