/*
 * Builds a 1920 by 1080 composition on the graphics dispatcher at construction and renders single
 * objects to streams through the same dispatcher.
 */
using System.IO;

namespace GraphicsEngine
{
    /// <summary>
    /// Generates composition to be used as preview for clips
    /// </summary>
    public class GraphicsPreview : GraphicsBase
    {
        private GraphicsDevice m_Device;
        private GraphicsComposition m_Composition;

        /// <summary>
        /// Gets the underlying graphics composition
        /// </summary>
        public GraphicsComposition Composition
        {
            get { return m_Composition; }
        }

        public GraphicsPreview(GraphicsDevice dev)
        {
            m_Device = dev;
            CreateMTA();
        }

        // Creates MTA composition
        private void CreateMTA()
        {
            // The document and composition are created inside the dispatcher call, and both are
            // handed to AddDisp, composition first.
            GraphicsDispatcher.Current.Invoke((a) =>
            {
                GraphicsDocument d = new GraphicsDocument(1920, 1080);
                m_Composition = new GraphicsComposition(m_Device, d);
                AddDisp(m_Composition);
                AddDisp(d);
            });
        }

        public Stream GetThumbnail(GraphicsObject o)
        {
            // s stays null unless Invoke has run the delegate by the time it returns, so the
            // result depends on Invoke completing the render first.
            Stream s = null;
            GraphicsDispatcher.Current.Invoke((a) =>
            {
                s = o.RenderToStream();
            });
            return s;
        }

    }
}
