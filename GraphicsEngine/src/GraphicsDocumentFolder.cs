/*
 * Loads and saves a document kept as a folder. The folder constructor passes document.xml to Init
 * and reads resources.xml. For each source it opens the data file named by its guid attribute and
 * has the device build a bitmap on the dispatcher thread. It keeps the file's raw bytes on that
 * bitmap and registers each resource's bitmaps in the shared cache under its filename attribute.
 * Save writes the same layout back, taking bitmaps from the cache rather than from what was
 * loaded. DisposeInternal removes the cache entries recorded at load time.
 */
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
        /// <summary>
        /// From the device's BitmapCache when loaded from a folder, or passed in otherwise. Save
        /// writes every URL this cache reports as in use, not only those this document loaded.
        /// </summary>
        private GraphicsBitmapCache m_Cache;
        /// <summary>
        /// Filled only by the folder constructor; with the XmlDocument constructor it stays empty,
        /// so disposal removes nothing from the cache.
        /// </summary>
        private List<string> m_CacheFilenames;
        private byte[] m_Thumbnail;
        /// <summary>
        /// Set only by the XmlDocument constructor; the folder constructor leaves it false, so Save
        /// then keeps the original paths.
        /// </summary>
        private bool m_Generalize;

        /// <summary>
        /// Raw PNG bytes; null means no thumbnail, and Save then writes no thumbnail file.
        /// </summary>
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

        /// <summary>
        /// Wraps an already parsed document; no resources or thumbnail are loaded and nothing is
        /// added to the cache.
        /// </summary>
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
            // The package is disposed once the bytes are copied out, which is why a byte array is
            // returned rather than a stream.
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
            // These closure objects hold the device, node and stream for the callback that runs on
            // the dispatcher thread.
            var closureDevice = new ClosureDevice();
            closureDevice.grapDevice = dev;
            m_CacheFilenames = new List<string>();
            m_Cache = closureDevice.grapDevice.BitmapCache;
            string documentXml = ReadXML(strDirName + "/document.xml");
            Init(documentXml);
            string resourcesXml = ReadXML(strDirName + "/resources.xml");
            var xmlDocument = new XmlDocument();
            // LoadXml throws on empty text, so a missing or unreadable resources.xml makes the
            // constructor throw even though ReadXML itself does not.
            xmlDocument.LoadXml(resourcesXml);
            foreach (XmlNode xmlNode in xmlDocument.SelectNodes("resources/resource"))
            {
                var filenameAttribute = xmlNode.Attributes.GetNamedItem("filename");
                // A resource element without a filename attribute is skipped entirely and never
                // reaches the cache.
                bool hasFilename = filenameAttribute != null;
                if (hasFilename)
                {
                    var filename = filenameAttribute.InnerText;
                    var bitmaps = new List<GraphicsBitmapResource>();
                    foreach (XmlNode sourceNode in xmlNode.SelectNodes("source"))
                    {
                        var closureXmlNodeDevice = new ClosureXmlNodeDevice();
                        closureXmlNodeDevice.device = closureDevice;
                        closureXmlNodeDevice.xmlNode = sourceNode;
                        var guidAttribute =
                            closureXmlNodeDevice.xmlNode.Attributes.GetNamedItem("guid");
                        // Sources without a valid GUID attribute are skipped, since the GUID is
                        // also the data file name.
                        bool hasValidGuid = guidAttribute != null && Guid.TryParse(guidAttribute.InnerText, out _);
                        if (hasValidGuid)
                        {
                            var closureStream = new ClosureStream();
                            closureStream.clsXmlNodeDevice = closureXmlNodeDevice;
                            // Opening the data file happens before the try, so if the file is
                            // missing, the exception leaves before any stream exists to dispose.
                            closureStream.stream = ReadStream(strDirName + "/" + guidAttribute.InnerText);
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
                                // An exception from CreateBitmap reaches here through the
                                // dispatcher's rethrow in Invoke; the finally below still closes
                                // the stream.
                                clsBitmapStream.grapBitmap.Shared = true;
                                // Rewinds the stream after creation so the raw bytes can be kept
                                // as SourceData for saving later.
                                clsBitmapStream.clsStream.stream.Position = 0L;
                                // Length minus 1 plus 1 is just the length; checked casts throw on
                                // files over int.MaxValue bytes.
                                var sourceData = new byte[checked(
                                    (int)(checked(clsBitmapStream.clsStream.stream.Length - 1L) +
                                          1L))];
                                clsBitmapStream.clsStream.stream.Read(sourceData, 0, sourceData.Length);
                                clsBitmapStream.grapBitmap.SourceData = sourceData;
                                bitmaps.Add(clsBitmapStream.grapBitmap);
                            }
                            finally
                            {
                                // The stream is closed only after the dispatcher call has returned
                                // and the bytes have been copied.
                                closureStream.stream?.Dispose();
                            }
                        }
                    }

                    // Runs even when every source was skipped, so an empty bitmap array is still
                    // added and its filename still recorded.
                    GraphicsLogging.WriteInfo(filename, "DocumentBitmapAdd");
                    // Each file name is recorded so Dispose can remove exactly the entries this
                    // document added to the shared cache.
                    m_Cache.AddFromDocument(filename, bitmaps.ToArray());
                    m_CacheFilenames.Add(filename);
                }
            }

            // The thumbnail is read last, from the same folder path.
            m_Thumbnail = GetThumbnailInternal(strDirName);
        }

        public string[] GetCacheFilenames()
        {
            // A copy, so callers cannot change the list that disposal uses.
            return m_CacheFilenames.ToArray();
        }

        /// <summary>
        /// Releases this document's cache entries before base disposal.
        /// </summary>
        protected override void DisposeInternal()
        {
            // Removes one entry per recorded filename, so a filename that appeared in two resource
            // elements is removed twice.
            if (m_CacheFilenames != null && m_Cache != null)
            {
                foreach (var filename in m_CacheFilenames)
                {
                    GraphicsLogging.WriteInfo(filename, "DocumentBitmapRemove");
                    m_Cache.RemoveFromDocument(filename);
                }
            }

            base.DisposeInternal();
        }

        /// <summary>
        /// Zip variant, used by the static GetThumbnail; the folder variant below serves the
        /// constructor.
        /// </summary>
        private static byte[] GetThumbnailInternal(ZipPackage z)
        {
            string szPath = "/thumbnail.png";

            bool partExists = z.PartExists(new Uri(szPath, UriKind.Relative));
            byte[] result;
            if (partExists)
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

        /// <summary>
        /// Checks File.Exists first so a folder without a thumbnail gives null instead of throwing.
        /// </summary>
        private static byte[] GetThumbnailInternal(string strDir)
        {
            string thumbnailName = "/thumbnail.png";
            if (!File.Exists(strDir + thumbnailName))
            {
                return null;
            }

            using (var stream = new FileStream(strDir + thumbnailName, FileMode.Open, FileAccess.Read))
            {
                var array = new byte[checked((int)(checked(stream.Length - 1L) + 1L))];
                stream.Read(array, 0, array.Length);
                return array;
            }
        }

        /// <summary>
        /// Reads a package part as UTF-8 text; unlike the folder version, any exception from
        /// GetPart or the stream is not caught.
        /// </summary>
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
            // Starting from an empty string means any exception in opening or reading leaves "" as
            // the result.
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
            // Throws if the file is missing; the constructor relies on the caller's finally only
            // after this succeeds.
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
            XmlNode resourcesNode = xmlDocument.CreateElement("resources");
            // All Bitmap elements at any depth, selected once and reused for every URL.
            var bitmapNodes = m_Document.SelectNodes("//Bitmap");
            var urlsInUse = m_Cache.GetURLsInUse();
            foreach (var url in urlsInUse)
            {
                // One GUID per URL serves as the shared prefix of its generalized names; each
                // source below gets a separate GUID for its data file.
                var guid = Guid.NewGuid();
                var filename = url;
                if (m_Generalize)
                {
                    // For example, a URL ending in a.png becomes "<guid>\a.png", with only the
                    // file name of the URL kept.
                    filename = guid + "\\" + Path.GetFileName(url);
                    foreach (XmlNode bitmapNode in bitmapNodes)
                    {
                        var namedItem = bitmapNode.Attributes.GetNamedItem("Source");
                        // The comparison is exact and case-sensitive, so a Source differing only
                        // in case is not rewritten.
                        bool isSameUrl = namedItem != null &&
                                     Operators.CompareString(namedItem.InnerText, url, TextCompare: false) ==
                                     0;
                        if (isSameUrl)
                        {
                            // This rewrites m_Document in place, so the in-memory document keeps
                            // the generalized paths after Save.
                            namedItem.InnerText = filename;
                        }
                    }
                }

                var resourceNode = xmlDocument.CreateElement("resource");
                var filenameAttribute = xmlDocument.CreateAttribute("filename");
                filenameAttribute.InnerText = filename;
                resourceNode.Attributes.Append(filenameAttribute);
                var resources = m_Cache.GetResources(url);
                // With no resources this is -1 and the loop does not run, leaving a resource
                // element with no source children.
                var lastIndex = checked(resources.Length - 1);
                for (var j = 0; j <= lastIndex; j = checked(j + 1))
                {
                    // Sources with neither kept bytes nor an existing file are left out of
                    // resources.xml.
                    bool hasSource = resources[j].SourceData != null || File.Exists(resources[j].Source);
                    if (hasSource)
                    {
                        var sourceNode = xmlDocument.CreateElement("source");
                        var sourceGuid = Guid.NewGuid();
                        var guidAttribute = xmlDocument.CreateAttribute("guid");
                        guidAttribute.InnerText = sourceGuid.ToString();
                        sourceNode.Attributes.Append(guidAttribute);
                        var sourcePath = resources[j].Source;
                        if (m_Generalize)
                        {
                            // Sources of the same URL share that URL's GUID prefix, so they stay
                            // grouped under one generalized path.
                            sourcePath = guid + "\\" + Path.GetFileName(resources[j].Source);
                        }

                        // The loader passes this text to CreateBitmap as the bitmap's source path.
                        sourceNode.InnerText = sourcePath;
                        var data = resources[j].SourceData;
                        bool noSourceData = data == null;
                        if (noSourceData)
                        {
                            // Without kept bytes, the data is read from the source file now; the
                            // check above guaranteed that the file existed.
                            data = File.ReadAllBytes(resources[j].Source);
                        }

                        // Each source is written under its own new GUID, matching the guid
                        // attribute the loader reads.
                        WriteBinary(strDirName + "/" + sourceGuid, data);
                        resourceNode.AppendChild(sourceNode);
                    }
                }

                resourcesNode.AppendChild(resourceNode);
            }

            xmlDocument.AppendChild(resourcesNode);
            WriteXML(strDirName + "/resources.xml", xmlDocument.OuterXml);
            // document.xml is built only after the loop, so it contains any Source attributes
            // rewritten above.
            var xml = ToXML();
            WriteXML(strDirName + "/document.xml", xml);
            // The thumbnail is written only when one is set.
            bool hasThumbnail = m_Thumbnail != null;
            if (hasThumbnail)
            {
                WriteBinary(strDirName + "/thumbnail.png", m_Thumbnail);
            }
        }

        private void WriteXML(string filename, string xml)
        {
            WriteBinary(filename, Encoding.UTF8.GetBytes(xml));
        }

        private void WriteBinary(string filename, byte[] bytes)
        {
            // FileMode.Create overwrites an existing file; the target folder must already exist.
            using (var fileStream = new FileStream(filename, FileMode.Create))
            {
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Holds the state used by the bitmap creation callback run on the dispatcher thread.
        /// </summary>
        [Serializable]
		internal sealed class ClosureBitmapStream
		{
			/// <summary>
			/// Null until CreateGrapBitmap runs on the dispatcher thread; the loading loop reads it
			/// after Invoke returns.
			/// </summary>
			public GraphicsBitmapResource grapBitmap;

			public ClosureStream clsStream;

			/// <summary>
			/// Matches the WaitCallback shape; the lambda in the constructor calls the
			/// parameterless overload instead.
			/// </summary>
			internal void CreateGrapBitmap(object state)
			{
				CreateGrapBitmap();
			}

			internal void CreateGrapBitmap()
			{
				// Passes the source element's text, the path that Save wrote, together with the
				// open data stream to the device.
				grapBitmap = clsStream.clsXmlNodeDevice.device.grapDevice.CreateBitmap(clsStream.clsXmlNodeDevice.xmlNode.InnerText, clsStream.stream);
			}
		}

		[Serializable]
		internal sealed class ClosureDevice
		{
			/// <summary>
			/// The device whose BitmapCache and CreateBitmap the constructor uses.
			/// </summary>
			public GraphicsDevice grapDevice;
		}

		[Serializable]
		internal sealed class ClosureXmlNodeDevice
		{
			/// <summary>
			/// The source element whose inner text becomes the bitmap's path.
			/// </summary>
			public XmlNode xmlNode;

			public ClosureDevice device;
		}

		[Serializable]
		internal sealed class ClosureStream
		{
			/// <summary>
			/// The open data file, disposed by the constructor's finally after the bitmap is
			/// created.
			/// </summary>
			public Stream stream;
			public ClosureXmlNodeDevice clsXmlNodeDevice;
		}
	}
}
