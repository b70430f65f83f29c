/*
 * Base for editors that keep the composition they edit and must implement the Compose and Render
 * passes.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsEditorBase : GraphicsBase
    {
        protected GraphicsCompositionRenderBase m_Composition;

        public abstract void Render(GraphicsContext ctx);

        public abstract void Compose(GraphicsContext ctx);

        public GraphicsEditorBase(GraphicsCompositionRenderBase c)
        {
            m_Composition = c;
        }
    }
}
