using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    /// <summary>
    /// A document stored as a folder: document.xml, resources.xml listing bitmaps, one file per
    /// bitmap source named by a GUID, and thumbnail.png.
    /// </summary>
    public class GraphicsDocumentFolder : GraphicsDocumentXML
    {
        private GraphicsBitmapCache m_Cache;
        private List<string> m_CacheFilenames;
        private byte[] m_Thumbnail;
        private bool m_Generalize;

        public byte[] Thumbnail
        {
            get
            {
                return m_Thumbnail;
            }

            set
            {
                m_Thumbnail = value;
            }
        }

        public GraphicsDocumentFolder(XmlDocument x, GraphicsBitmapCache c, bool generalize) : base(x)
        {
            m_CacheFilenames = new List<string>();
            m_Cache = c;
            m_Generalize = generalize;
        }

        /// <summary>
        /// Reads the thumbnail from a zip package rather than a folder; null if the package has no
        /// thumbnail part.
        /// </summary>
        public static byte[] GetThumbnail(string szFilename)
        {
            using (var p = (ZipPackage)Package.Open(szFilename, FileMode.Open, FileAccess.Read))
            {
                return GetThumbnailInternal(p);
            }
        }

        /// <summary>
        /// A missing or unreadable XML file reads as empty text. A missing thumbnail file gives a
        /// null thumbnail.
        /// </summary>
        public GraphicsDocumentFolder(string strDirName, GraphicsDevice dev)
        {
            var closureDevice = new ClosureDevice();
            closureDevice.grapDevice = dev;
            m_CacheFilenames = new List<string>();
            m_Cache = closureDevice.grapDevice.BitmapCache;
            string xml = ReadXML(strDirName + "/document.xml");
            Init(xml);
            string xml2 = ReadXML(strDirName + "/resources.xml");
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml2);
            foreach (XmlNode xmlNode in xmlDocument.SelectNodes("resources/resource"))
            {
                var namedItem = xmlNode.Attributes.GetNamedItem("filename");
                bool flag = namedItem != null;
                if (flag)
                {
                    var innerText = namedItem.InnerText;
                    var list = new List<GraphicsBitmapResource>();
                    foreach (XmlNode sourceNode in xmlNode.SelectNodes("source"))
                    {
                        var closureXmlNodeDevice = new ClosureXmlNodeDevice();
                        closureXmlNodeDevice.device = closureDevice;
                        closureXmlNodeDevice.xmlNode = sourceNode;
                        var namedItem2 =
                            closureXmlNodeDevice.xmlNode.Attributes.GetNamedItem("guid");
                        // Sources without a valid GUID attribute are skipped, since the GUID is
                        // also the data file name.
                        bool flag2 = namedItem2 != null && Guid.TryParse(namedItem2.InnerText, out _);
                        if (flag2)
                        {
                            var closureStream = new ClosureStream();
                            closureStream.clsXmlNodeDevice = closureXmlNodeDevice;
                            closureStream.stream = ReadStream(strDirName + "/" + namedItem2.InnerText);
                            try
                            {
                                var clsBitmapStream = new ClosureBitmapStream();
                                clsBitmapStream.clsStream = closureStream;
                                clsBitmapStream.grapBitmap = null;
                                // Bitmaps are created on the dispatcher thread; this blocks until
                                // creation finishes or 5 seconds pass.
                                GraphicsDispatcher.Current.Invoke((object state) =>
                                    {
                                        clsBitmapStream.CreateGrapBitmap();
                                    });
                                clsBitmapStream.grapBitmap.Shared = true;
                                // Rewinds the stream after creation so the raw bytes can be kept
                                // as SourceData for saving later.
                                clsBitmapStream.clsStream.stream.Position = 0L;
                                // Length minus 1 plus 1 is just the length; checked casts throw on
                                // files over int.MaxValue bytes.
                                var array = new byte[checked(
                                    (int)(checked(clsBitmapStream.clsStream.stream.Length - 1L) +
                                          1L))];
                                clsBitmapStream.clsStream.stream.Read(array, 0, array.Length);
                                clsBitmapStream.grapBitmap.SourceData = array;
                                list.Add(clsBitmapStream.grapBitmap);
                            }
                            finally
                            {
                                ((IDisposable)closureStream.stream)?.Dispose();
                            }
                        }
                    }

                    GraphicsLogging.WriteInfo(innerText, "DocumentBitmapAdd");
                    // Each file name is recorded so Dispose can remove exactly the entries this
                    // document added to the shared cache.
                    m_Cache.AddFromDocument(innerText, list.ToArray());
                    m_CacheFilenames.Add(innerText);
                }
            }

            m_Thumbnail = GetThumbnailInternal(strDirName);
        }

        public string[] GetCacheFilenames()
        {
            return m_CacheFilenames.ToArray();
        }

        /// <summary>
        /// Releases this document's cache entries before base disposal.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (m_CacheFilenames != null && m_Cache != null)
            {
                foreach (var add in m_CacheFilenames)
                {
                    GraphicsLogging.WriteInfo(add, "DocumentBitmapRemove");
                    m_Cache.RemoveFromDocument(add);
                }
            }

            base.DisposeInternal();
        }

        private static byte[] GetThumbnailInternal(ZipPackage z)
        {
            string szPath = "/thumbnail.png";

            bool flag = z.PartExists(new Uri(szPath, UriKind.Relative));
            byte[] result;
            if (flag)
            {
                using (var stream = ReadStream(z, szPath))
                {
                    var array = new byte[checked((int)(checked(stream.Length - 1L) + 1L))];
                    stream.Read(array, 0, array.Length);
                    result = array;
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        private static byte[] GetThumbnailInternal(string strDir)
        {
            string text = "/thumbnail.png";
            if (!File.Exists(strDir + text))
            {
                return null;
            }

            using (var stream = new FileStream(strDir + text, FileMode.Open, FileAccess.Read))
            {
                var array = new byte[checked((int)(checked(stream.Length - 1L) + 1L))];
                stream.Read(array, 0, array.Length);
                return array;
            }
        }

        private string ReadXML(ZipPackage z, string url)
        {
            using (var stream = z.GetPart(new Uri(url, UriKind.Relative)).GetStream())
            {
                var array = new byte[checked((int)(checked(stream.Length - 1L) + 1L))];
                stream.Read(array, 0, array.Length);
                return Encoding.UTF8.GetString(array);
            }
        }

        /// <summary>
        /// Any read error gives an empty string.
        /// </summary>
        private string ReadXML(string strFillPath)
        {
            StreamReader streamReader = null;
            var result = "";
            try
            {
                streamReader = new StreamReader(strFillPath, Encoding.UTF8);
                result = streamReader.ReadToEnd();
            }
            catch
            {
                // ignored
            }
            finally
            {
                streamReader?.Close();
            }

            return result;
        }

        private static Stream ReadStream(ZipPackage z, string url)
        {
            return z.GetPart(new Uri(url, UriKind.Relative)).GetStream();
        }

        private static Stream ReadStream(string strFillPath)
        {
            return new FileStream(strFillPath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Each URL in use gets a fresh GUID. With generalize on, the path becomes GUID\filename
        /// and matching Bitmap Source attributes are rewritten to it, so the saved document no
        /// longer depends on the original paths.
        /// </summary>
        public override void Save(string strDirName)
        {
            var xmlDocument = new XmlDocument();
            XmlNode xmlNode = xmlDocument.CreateElement("resources");
            var xmlNodeList = m_Document.SelectNodes("//Bitmap");
            var uRLsInUse = m_Cache.GetURLsInUse();
            foreach (var text in uRLsInUse)
            {
                var guid = Guid.NewGuid();
                var text2 = text;
                bool generalize = m_Generalize;
                if (generalize)
                {
                    text2 = guid + "\\" + Path.GetFileName(text);
                    foreach (XmlNode bitmapNode in xmlNodeList)
                    {
                        var namedItem = bitmapNode.Attributes.GetNamedItem("Source");
                        bool flag3 = namedItem != null &&
                                     Operators.CompareString(namedItem.InnerText, text, TextCompare: false) ==
                                     0;
                        if (flag3)
                        {
                            namedItem.InnerText = text2;
                        }
                    }
                }

                var xmlNode2 = xmlDocument.CreateElement("resource");
                var xmlAttribute = xmlDocument.CreateAttribute("filename");
                xmlAttribute.InnerText = text2;
                xmlNode2.Attributes.Append(xmlAttribute);
                var resources = m_Cache.GetResources(text);
                var num = checked(resources.Length - 1);
                for (var j = 0; j <= num; j = checked(j + 1))
                {
                    // Sources with neither kept bytes nor an existing file are left out of
                    // resources.xml.
                    bool flag = resources[j].SourceData != null || File.Exists(resources[j].Source);
                    if (flag)
                    {
                        var xmlNode3 = xmlDocument.CreateElement("source");
                        var guid2 = Guid.NewGuid();
                        var xmlAttribute2 = xmlDocument.CreateAttribute("guid");
                        xmlAttribute2.InnerText = guid2.ToString();
                        xmlNode3.Attributes.Append(xmlAttribute2);
                        var text3 = resources[j].Source;
                        bool generalize2 = m_Generalize;
                        if (generalize2)
                        {
                            text3 = guid + "\\" + Path.GetFileName(resources[j].Source);
                        }

                        xmlNode3.InnerText = text3;
                        var array = resources[j].SourceData;
                        bool flag2 = array == null;
                        if (flag2)
                        {
                            array = File.ReadAllBytes(resources[j].Source);
                        }

                        // Each source is written under its own new GUID, matching the guid
                        // attribute the loader reads.
                        WriteBinary(strDirName + "/" + guid2, array);
                        xmlNode2.AppendChild(xmlNode3);
                    }
                }

                xmlNode.AppendChild(xmlNode2);
            }

            xmlDocument.AppendChild(xmlNode);
            WriteXML(strDirName + "/resources.xml", xmlDocument.OuterXml);
            var xml = ToXML();
            WriteXML(strDirName + "/document.xml", xml);
            // The thumbnail is written only when one is set.
            bool flag4 = m_Thumbnail != null;
            if (flag4)
            {
                WriteBinary(strDirName + "/thumbnail.png", m_Thumbnail);
            }
        }

        private void WriteXML(string filename, string xml)
        {
            WriteBinary(filename, Encoding.UTF8.GetBytes(xml));
        }

        private void WriteBinary(string filename, byte[] bites)
        {
            using (var fileStream = new FileStream(filename, FileMode.Create))
            {
                fileStream.Write(bites, 0, bites.Length);
            }
        }

        /// <summary>
        /// Holds the state used by the bitmap creation callback run on the dispatcher thread.
        /// </summary>
        [Serializable]
		internal sealed class ClosureBitmapStream
		{
			public GraphicsBitmapResource grapBitmap;

			public ClosureStream clsStream;

			internal void CreateGrapBitmap(object state)
			{
				CreateGrapBitmap();
			}

			internal void CreateGrapBitmap()
			{
				grapBitmap = clsStream.clsXmlNodeDevice.device.grapDevice.CreateBitmap(clsStream.clsXmlNodeDevice.xmlNode.InnerText, clsStream.stream);
			}
		}

		[Serializable]
		internal sealed class ClosureDevice
		{
			public GraphicsDevice grapDevice;
		}

		[Serializable]
		internal sealed class ClosureXmlNodeDevice
		{
			public XmlNode xmlNode;

			public ClosureDevice device;
		}

		[Serializable]
		internal sealed class ClosureStream
		{
			public Stream stream;
			public ClosureXmlNodeDevice clsXmlNodeDevice;
		}
	}
}
