/*
 * An abstract property container whose properties resolve to the composition passed in at
 * construction, not to the container itself.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsCompositionProperties : GraphicsProperties
    {
        protected GraphicsCompositionBase m_Composition;

        public GraphicsCompositionProperties(GraphicsCompositionBase c)
        {
            m_Composition = c;
        }

        protected override GraphicsCompositionBase GetCompositionForProperty(GraphicsProperty p)
        {
            return m_Composition;
        }
    }
}
