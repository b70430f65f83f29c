/*
 * Base for device-side effects: keeps the settings it was created with and chains through indexed
 * inputs and one output.
 */
namespace GraphicsEngine
{
    public abstract class GraphicsEffectResource : GraphicsResource
    {
        protected GraphicsEffectProperties m_Properties;

        public abstract void SetInput(int index, GraphicsEffectSurface src);
        public abstract GraphicsEffectSurface GetOutput();

        public GraphicsEffectProperties Properties
        {
            get { return m_Properties; }
        }

        /// <summary>
        /// Stores the settings struct; because it is a struct, the Properties getter returns a copy
        /// of it.
        /// </summary>
        public GraphicsEffectResource(GraphicsEffectProperties props)
        {
            m_Properties = props;
        }

        /// <summary>
        /// Does nothing unless a derived effect overrides it.
        /// </summary>
        public virtual void Render()
        {
        }

    }
}
