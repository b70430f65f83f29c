/*
 * Base for device resources. Shared keeps GraphicsResourceProperties from disposing one it
 * replaces.
 */
namespace GraphicsEngine
{
    public class GraphicsResource : GraphicsBase
    {
        private bool m_Shared;
        public bool Shared {
            get		{
                return m_Shared;
            }
            set		{
                m_Shared = value;
            }
        }
    }
}
