/*
 * Owns one rendering device and the renderer built on it, and opens documents into instances.
 * Opening a file or stream checks its first two bytes. A "PK" start yields a zip document and any
 * other start yields an XML document. A directory path yields a folder document, and the zip and
 * folder documents also receive the device. Each OpenInstance overload opens a document and wraps
 * it with CreateInstance. The OpenResult overloads report any exception as IsOK false plus its
 * message instead of throwing.
 */
using System;
using System.IO;

namespace GraphicsEngine
{
    public abstract class GraphicsFactory : GraphicsBase 
    {
        /// <summary>
        /// Static, so one flag is shared by every factory and read or written through IsDesignMode.
        /// </summary>
        static private bool _isDesignMode;
        private GraphicsDevice m_Device;
        private GraphicsRenderer m_Renderer;
        /// <summary>
        /// Frame rate handed to the constructor and kept for derived classes.
        /// </summary>
        protected GraphicsRational m_FPS;

        public GraphicsDevice Device { get { return m_Device; } }
        public GraphicsRenderer Renderer { get { return m_Renderer; } }
        public static bool IsDesignMode { get { return GraphicsFactory._isDesignMode; } set { GraphicsFactory._isDesignMode = value; } }

        /// <summary>
        /// The device is created before the renderer because the renderer is built on it; both are
        /// registered for disposal with this factory. Without a device there is no renderer.
        /// </summary>
        public GraphicsFactory(GraphicsRational fps)
        {
            m_FPS = fps;

            // Device
            m_Device = CreateDevice();

            AddDisp(m_Device);

            // Renderer; a device that could not be created leaves the factory without one
            if (m_Device != null)
            {
                m_Renderer = new GraphicsRenderer(m_Device);

                AddDisp(m_Renderer);
            }
        }

        public GraphicsInstance CreateInstance(GraphicsDocument doc)
        {
            GraphicsInstance inst = new GraphicsInstance(this, doc);
            return inst;
        }
        public GraphicsInstance OpenInstance(string szFilename, OpenResult openResult)
        {
            // A null argument is replaced by a local object, so the call still works but the
            // caller gets no status back.
            if (openResult == null)
            {
                openResult = new OpenResult();
            }
            try
            {
                GraphicsInstance inst = OpenInstance(szFilename);
                openResult.IsOK = true;
                openResult.Message = string.Empty;
                return inst;
            }
            catch(Exception ex)
            {
                // Any exception from opening or wrapping, GraphicsException included, ends here;
                // the caller gets null and the exception's message.
                openResult.IsOK = false;
                openResult.Message = ex.Message;
                return null;
            }
        }

        public GraphicsInstance OpenInstance(MemoryStream stream, OpenResult openResult)
        {
            if (openResult == null)
            {
                openResult = new OpenResult();
            }
            try
            {
                GraphicsInstance inst = OpenInstance(stream);
                openResult.IsOK = true;
                openResult.Message = string.Empty;
                return inst;
            }
            catch (Exception ex)
            {
                openResult.IsOK = false;
                openResult.Message = ex.Message;
                return null;
            }
        }

        public GraphicsInstance OpenInstance(MemoryStream stream)
        {
            GraphicsDocument doc = OpenDocument(stream);
            return CreateInstance(doc);
        }

        public GraphicsInstance OpenInstance(string szFilename)
        {
            GraphicsDocument doc = OpenDocument(szFilename);
            return CreateInstance(doc);

        }

        public GraphicsDocument OpenDocument(MemoryStream stream)
        {
            // Reads two bytes from the stream's current position, then rewinds to absolute
            // position 0, so the document content must start at the stream's beginning.
            byte[] data = new byte[2];
            int nRead = stream.Read(data, 0, data.Length);
            // A stream shorter than two bytes cannot be classified and is rejected.
            if (nRead < data.Length)
            {
                throw new GraphicsException("Invalid file format.");
            }
            stream.Position = 0;

            // The bytes 'P','K' (the zip signature) select the zip reader; every other start goes
            // to the XML reader.
            if (data[0] == 'P' && data[1] == 'K')
            {
                return new GraphicsDocumentZip(stream, m_Device);
            }
            else
            {
                return new GraphicsDocumentXML(stream);
            }

        }

        public GraphicsDocument OpenDocument(string szFileOrDir)
        {
            // An existing file is checked before a directory; a path that is neither throws
            // GraphicsException with the path in its message.
            if (File.Exists(szFileOrDir))
            {
                // Opened read-only with FileShare.Read so other readers can keep the file open;
                // the stream is closed when this block exits.
                using (FileStream fs = new FileStream(szFileOrDir, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] data = new byte[2];
                    int nRead = fs.Read(data, 0, data.Length);
                    if (nRead < data.Length)
                    {
                        throw new GraphicsException("Invalid file format.");
                    }
                    fs.Position = 0;

                    if (data[0] == 'P' && data[1] == 'K')
                    {
                        return new GraphicsDocumentZip(fs, m_Device);
                    }
                    else
                    {
                        return new GraphicsDocumentXML(fs);
                    }
                }

            }
            else if (Directory.Exists(szFileOrDir))
            {
                return new GraphicsDocumentFolder(szFileOrDir, m_Device);
            }
            else
            {
                throw new GraphicsException("文件或目录没有找到: " + szFileOrDir);
            }
        }

        public abstract GraphicsDevice CreateDevice();

        /// <summary>
        /// Variant taking an OpenResult for status; the constructor uses only the parameterless
        /// overload.
        /// </summary>
        public abstract GraphicsDevice CreateDevice(OpenResult openResult);
    }
}
