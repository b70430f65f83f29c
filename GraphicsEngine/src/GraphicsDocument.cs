/*
 * Base for a document with a fixed pixel width and height. Size and Format are recomputed from
 * them on every read. The resource-saving and XML hooks return false or empty text unless a
 * subclass overrides them.
 */
namespace GraphicsEngine
{
    public class GraphicsDocument : GraphicsBase
    {
        protected int m_Width;
        protected int m_Height;

        /// <summary>
        /// Leaves width and height at zero for subclasses to assign through the protected fields.
        /// </summary>
        protected GraphicsDocument()
        {
        }

        public GraphicsDocument(int w, int he)
        {
            m_Width = w;
            m_Height = he;
        }

        public int Width
        {
            get
            {
                return m_Width;
            }
        }

        public int Height
        {
            get
            {
                return m_Height;
            }
        }

        public GraphicsSize Size
        {
            get
            {
                return new GraphicsSize(m_Width, m_Height);
            }
        }

        /// <summary>
        /// Derived from Size through GraphicsHelper on each call, so it follows any change a
        /// subclass makes to the fields.
        /// </summary>
        public GraphicsFormat Format
        {
            get
            {
                return GraphicsHelper.GetFormatFromSize(Size);
            }
        }

        public string TempResDirectory { get; protected set; }

        public virtual bool SaveResTo(string fullPath, string resName)
        {
            return false;
        }

        public virtual string GetDocumentXML()
        {
            return string.Empty;
        }

        public virtual string GetResXML()
        {
            return string.Empty;
        }
	}
}
