namespace GraphicsEngine
{
    /// <summary>
    /// Names the object whose shape masks its owner ("Object"); the name is resolved when the owner
    /// is composed, since the masking object may be loaded after the owner.
    /// </summary>
    [GraphicsXMLAttribute("Mask", false)]
    public class GraphicsMask : GraphicsObjectReference
    {
        public GraphicsMask(GraphicsCompositionBase c) : base(c)
        {
        }

        /// <summary>
        /// Resolves the name again when nothing is cached yet or the cached object was renamed.
        /// </summary>
        public void InitializeMask()
        {
            string n = Object;
            if (string.IsNullOrEmpty(n))
            {
                m_Object = null;
            }
            else if (m_Object == null || m_Object.IsDisposed || m_Object.Name != n)
            {
                RefreshObject();
            }
        }
    }
}
