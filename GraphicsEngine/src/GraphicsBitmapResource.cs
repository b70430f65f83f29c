using System;

namespace GraphicsEngine
{
    /// <summary>
    /// A device bitmap. Source names where it came from (file, cache key or URL); SourceData keeps
    /// the encoded bytes it was loaded from, so a document can write it out again.
    /// </summary>
    public class GraphicsBitmapResource : GraphicsResource
    {
        private GraphicsSize m_Size;
        private string m_Source;

        public GraphicsSize Size
        {
            get { return m_Size; }
        }

        public string Source
        {
            get { return m_Source; }
        }

        public byte[] SourceData { get; set; }

        /// <summary>
        /// Start of the pixel memory when the bitmap was made from a raw pointer.
        /// </summary>
        public IntPtr Scan0 { get; set; }

        public GraphicsBitmapResource(GraphicsSize sz, string src)
        {
            m_Size = sz;
            m_Source = src;
        }
    }
}
