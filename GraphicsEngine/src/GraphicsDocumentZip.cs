/*
 * Stores a graphics document as a zip package holding document.xml, resources.xml, one binary part
 * per bitmap source, video and audio parts, and an optional thumbnail.png. Reading loads the XML
 * through the base class, rebuilds each listed bitmap resource into the device's bitmap cache, and
 * extracts media parts to a per-document temp directory, pointing Source and AudioSource at those
 * temp paths. Saving does the reverse: it copies files into new parts and switches the attributes
 * to part names only long enough to serialize document.xml, then restores the local paths from
 * m_SavedMediaSources. DisposeInternal removes the cache entries that reading added.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDocumentZip : GraphicsDocumentXML
    {
        /// <summary>
        ///  キャッシュ
        /// </summary>
        private GraphicsBitmapCache m_Cache;
        /// <summary>
        /// キャッシュのファイル名
        /// </summary>
        private List<string> m_CacheFilenames;

        /// <summary>
        /// サムネイル
        /// </summary>
        private byte[] m_Thumbnail;
        public byte[] Thumbnail
        {
            get { return m_Thumbnail; }
            set { m_Thumbnail = value; }
        }

        /// <summary>
        /// 新規のドキュメント作成時の変換方式
        /// </summary>
        private bool m_Generalize;

        private const long BUFFER_SIZE = 4096L;

        /// <summary>
        /// 保存時に書き換えたメディアファイルの元のパス
        /// </summary>
        private readonly List<KeyValuePair<XmlNode, string>> m_SavedMediaSources = new List<KeyValuePair<XmlNode, string>>();

        /// <summary>
        /// ドキュメントXML
        /// </summary>
        public string DocumentXML { get; private set; } = string.Empty;

        /// <summary>
        /// リソースXML
        /// </summary>
        public string ResXML { get; private set; } = string.Empty;

        /// <summary>
        /// 新規のドキュメント作成
        /// </summary>
        /// <param name="x">XML定義</param>
        /// <param name="c">キャッシュ</param>
        /// <param name="generalize">ファイル名を汎用化するかどうか</param>
        public GraphicsDocumentZip(XmlDocument x, GraphicsBitmapCache c, bool generalize) : base(x)
        {
            // Nothing is read from a package here, so the filename list starts empty and
            // DisposeInternal removes nothing from c.
            m_CacheFilenames = new List<string>();
            m_Cache = c;
            m_Generalize = generalize;
        }

        /// <summary>
        /// ファイル名を指定してサムネイル取得
        /// </summary>
        /// <param name="szFilename">取得対象ファイル</param>
        public static byte[] GetThumbnail(string szFilename)
        {
            // The package is opened read-only and closed before returning, so a thumbnail can be
            // read without building a document.
            using (var z = (ZipPackage)Package.Open(szFilename, FileMode.Open, FileAccess.Read))
            {
                return GetThumbnailInternal(z);
            }
        }

        /// <summary>
        /// ストリームから初期化
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="dev">デバイス</param>
        public GraphicsDocumentZip(Stream s, GraphicsDevice dev)
        {
            // The base default constructor runs first with an empty XmlDocument, and Read then
            // supplies the content.
            Read(s, dev);
        }

        /// <summary>
        /// ストリームから読み込み
        /// </summary>
        /// <param name="s">ストリーム</param>
        /// <param name="dev">デバイス</param>
        private void Read(Stream s, GraphicsDevice dev)
        {
            // Order matters: document.xml must go through Init before the media steps below,
            // because they query and edit m_Document.
            m_CacheFilenames = new List<string>();
            m_Cache = dev.BitmapCache;
            using (ZipPackage z = (ZipPackage)Package.Open(s, FileMode.Open, FileAccess.Read))
            {
                // GetPart throws if /document.xml or /resources.xml is missing, so a readable
                // package needs both parts.
                string xml = ReadXML(z, "/document.xml");
                DocumentXML = xml;
                Init(xml);
                xml = ReadXML(z, "/resources.xml");
                ResXML = xml;
                // リソースの復元
                XmlDocument xmlRes = new XmlDocument();
                xmlRes.LoadXml(xml);
                // Each resource element names a cache key in its filename attribute and holds
                // source children; a resource without filename is skipped with all its sources.
                var xmlNodeEnumerator = xmlRes.SelectNodes("resources/resource").GetEnumerator();
                while (xmlNodeEnumerator.MoveNext())
                {
                    XmlNode r = (XmlNode)xmlNodeEnumerator.Current;
                    XmlNode name = r.Attributes.GetNamedItem("filename");
                    if (name == null)
                    {
                        continue;
                    }
                    string filename = name.InnerText;
                    var tmp = new List<GraphicsBitmapResource>();
                    var sourceEnumerator = ((XmlNode)xmlNodeEnumerator.Current).SelectNodes("source").GetEnumerator();
                    while (sourceEnumerator.MoveNext())
                    {
                        XmlNode src = (XmlNode)sourceEnumerator.Current;
                        XmlNode guid = src.Attributes.GetNamedItem("guid");
                        if (guid == null)
                        {
                            continue;
                        }
                        // The guid attribute names the binary part written by Save (guid abc gives
                        // part /abc), while the element text is the original source path passed to
                        // CreateBitmap.
                        string url = "/" + guid.InnerText;
                        using (var stream = new MemoryStream())
                        {
                            ReadStream(z, url).CopyTo(stream);
                            // The stream is rewound twice: once so CreateBitmap reads from the
                            // start, and again so the same bytes can be copied out as SourceData.
                            stream.Position = 0L;
                            var bitmap = dev.CreateBitmap(src.InnerText, stream);
                            bitmap.Shared = true;
                            stream.Position = 0L;
                            // (Length - 1) + 1 equals Length: a 10-byte stream gives a 10-byte
                            // array and an empty stream an empty one; the checked cast throws
                            // OverflowException above int.MaxValue bytes.
                            var data = new byte[checked((int)(stream.Length - 1L) + 1)];
                            stream.Read(data, 0, data.Length);
                            // Keeping the raw bytes lets Save write this bitmap into a new package
                            // even when no file exists at its Source path.
                            bitmap.SourceData = data;
                            tmp.Add(bitmap);
                        }
                    }
                    GraphicsLogging.WriteInfo(filename, "DocumentBitmapAdd");
                    // All sources of one resource are registered together under its filename,
                    // which is recorded so DisposeInternal can undo this registration.
                    m_Cache.AddFromDocument(filename, tmp.ToArray());
                    m_CacheFilenames.Add(filename);
                }
                // ドキュメントにあるメディアファイル
                ReadMediaFiles(z, "//Layer//Video");
                // オーデオ
                ReadAudioFile(z);

                // Stored so that a later Save writes the same thumbnail into the new package.
                m_Thumbnail = GetThumbnailInternal(z);
            }
        }


        private void ReadAudioFile(ZipPackage z)
        {
            XmlNode comp = m_Document.SelectSingleNode("Composition");
            //古いファイルの場合、AudioSource属性が無い可能性がある
            if (comp == null || comp.Attributes == null || comp.Attributes["AudioSource"] == null) return;

            // An empty AudioSource is removed from the document instead of being kept.
            if (string.IsNullOrEmpty(comp.Attributes["AudioSource"].Value))
            {
                comp.Attributes.Remove(comp.Attributes["AudioSource"]);
                return;
            }


            string src = comp.Attributes["AudioSource"].Value;
            // PartExists and GetPart need a relative Uri; the attribute holds a part name such as
            // the /{guid}.ext form that Save assigns.
            Uri url = new Uri(src, UriKind.Relative);

            if (!z.PartExists(url))
            {
                // A reference to a part that is not in the package is dropped instead of failing
                // the load.
                comp.Attributes.Remove(comp.Attributes["AudioSource"]);
                return;
            }

            CreateTempResDirectory();
            // The extracted copy is always named bgm plus the original extension, so /x.mp3
            // becomes bgm.mp3 in the temp directory, and the attribute then holds that full local
            // path.
            src = System.IO.Path.Combine(TempResDirectory, "bgm" + Path.GetExtension(src));

            using (FileStream output = new FileStream(src, FileMode.Create))
            {
                using (Stream stream = z.GetPart(url).GetStream())
                {
                    CopyStream(stream, output);
                }
            }

            comp.Attributes["AudioSource"].Value = src;
        }

        private void CreateTempResDirectory()
        {
            // Created at most once per document, under a 32-hex-digit folder name from Guid format
            // N, and reused for every media file this instance extracts.
            if (string.IsNullOrEmpty(TempResDirectory))
            {
                TempResDirectory = System.IO.Path.Combine(GraphicsHelper.TempResRootDirectory, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(TempResDirectory);
            }
        }

        public override bool SaveResTo(string fullPath, string resName)
        {
            return m_Cache.SaveToDisk(fullPath, resName);
        }

        public override string GetResXML()
        {
            return ResXML;
        }

        public override string GetDocumentXML()
        {
            return DocumentXML;
        }

        private void ReadMediaFiles(ZipPackage z, string nodeName)
        {
            // Each matching node needs a Source attribute; a missing one throws inside the try,
            // and the catch removes the node.
            XmlNodeList nl = m_Document.SelectNodes(nodeName);
            string strTemp = "";
            int i = 0;
            foreach (XmlNode node in nl)
            {
                try
                {
                    strTemp = node.Attributes["Source"].Value;
                    CreateTempResDirectory();

                    // Drive-letter paths refer to local files and stay unchanged while the file
                    // exists; any other value is treated as a package part name.
                    if (GraphicsHelper.IsDriveLetterPath(strTemp))
                    {
                        if (!File.Exists(strTemp))
                        {
                            // 使用不可なのでスキップ
                            node.ParentNode.RemoveChild(node);
                            continue;
                        }
                    }
                    else
                    {
                        if (!strTemp.StartsWith("/"))
                        {
                            // Part names start with a slash, so a stored value such as media/a.mp4
                            // is looked up as /media/a.mp4.
                            strTemp = "/" + strTemp;
                        }
                        Uri url = new Uri(strTemp, UriKind.Relative);
                        if (!z.PartExists(url))
                        {
                            // 使用不可ファイルなのでノード削除
                            node.ParentNode.RemoveChild(node);
                            continue;
                        }

                        // Temp copies are named by i, so the third matched node with .mp4 becomes
                        // 2.mp4; a node removed by continue does not advance i, but a node removed
                        // by the catch does.
                        strTemp = System.IO.Path.Combine(TempResDirectory, i.ToString() + Path.GetExtension(strTemp));

                        using (FileStream output = new FileStream(strTemp, FileMode.Create, FileAccess.Write))
                        {
                            using (Stream stream = z.GetPart(url).GetStream())
                            {
                                CopyStream(stream, output);
                            }
                        }
                        node.Attributes["Source"].Value = strTemp;
                    }
                }
                catch (Exception)
                {
                    // エラーが出たらスキップ処理
                    node.ParentNode.RemoveChild(node);
                }
                i++;
            }
        }

        /// <summary>
        /// 指定したファイルのパスを取得
        /// </summary>
        public string[] GetCacheFilenames()
        {
            return m_CacheFilenames.ToArray();
        }

        protected override void DisposeInternal()
        {
            // Undoes each AddFromDocument made in Read, one call per recorded filename, before the
            // base cleanup runs.
            if (m_CacheFilenames != null && m_Cache != null)
            {
                foreach (string filename in m_CacheFilenames)
                {
                    GraphicsLogging.WriteInfo(filename, "DocumentBitmapRemove");
                    m_Cache.RemoveFromDocument(filename);
                }
            }
            base.DisposeInternal();
        }

        /// <summary>
        /// サムネイル取得
        /// </summary>
        private static byte[] GetThumbnailInternal(ZipPackage z)
        {
            string filename = "/thumbnail.png";
            Uri url = new Uri(filename, UriKind.Relative);
            // Returns null instead of throwing when the package has no thumbnail part.
            if (z.PartExists(url))
            {
                using (Stream s = ReadStream(z, filename))
                {
                    var buffer = new byte[checked((int)(s.Length - 1L) + 1)];
                    s.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// サムネイル
        /// </summary>
        private static byte[] GetThumbnailInternal(string strDir)
        {
            string filename = "/thumbnail.png";
            // strDir is joined by plain concatenation, so it is expected without a trailing
            // separator.
            using (Stream s = new FileStream(strDir + filename, FileMode.Open))
            {
                var buffer = new byte[checked((int)(s.Length - 1L) + 1)];
                s.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// XMLの読み込み
        /// </summary>
        private string ReadXML(ZipPackage z, string url)
        {
            using (var s = z.GetPart(new Uri(url, UriKind.Relative)).GetStream())
            {
                using (var ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    // The bytes are always decoded as UTF-8, which matches how WriteXML encodes
                    // these parts.
                    return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
            }

        }
        /// <summary>
        /// ファイルを直接指定してXMLを読み込み（出力履歴から復数の文書を開くために使用）
        /// </summary>
        /// <param name="strFillPath">ファイルフルパス</param>
        private string ReadXML(string strFillPath)
        {
            using (var s = new FileStream(strFillPath, FileMode.Open))
            {
                var buf = new byte[checked((int)(s.Length - 1L) + 1)];
                s.Read(buf, 0, buf.Length);
                return System.Text.Encoding.UTF8.GetString(buf);
            }
        }

        /// <summary>
        /// ストリーム読み込み
        /// </summary>
        private static Stream ReadStream(ZipPackage z, string url)
        {
            return z.GetPart(new Uri(url, UriKind.Relative)).GetStream();
        }

        /// <summary>
        /// ストリーム読み込みの内部実装
        /// </summary>
        /// <param name="strFillPath">ファイルフルパス</param>
        private static Stream ReadStream(string strFillPath)
        {
            return new FileStream(strFillPath, FileMode.Open);
        }
        /// <summary>
        /// セーブ
        /// </summary>
        /// <param name="szFilename">ファイル名</param>
        public override void Save(string szFilename)
        {
            // FileMode.Create replaces any existing file, and every part gets a fresh GUID name on
            // each save.
            using (ZipPackage z = (ZipPackage)Package.Open(szFilename, FileMode.Create))
            {
                // Holds only the attribute values rewritten during this call, which are restored
                // after document.xml is serialized.
                m_SavedMediaSources.Clear();
                var res = new XmlDocument();
                var resources = res.CreateElement("resources");
                XmlNodeList nlBitmap = m_Document.SelectNodes("//Bitmap");
                // Each URL the cache returns becomes one resource element, and its sources become
                // that element's children.
                string[] urls = m_Cache.GetURLsInUse();
                foreach (string url in urls)
                {
                    Guid g = System.Guid.NewGuid();
                    string filename = url;
                    if (m_Generalize)
                    {
                        // With generalization the cache key becomes a new GUID folder plus the
                        // bare file name, so C:\img\a.png becomes {guid}\a.png and no local
                        // directory is stored; the same g prefixes this resource and all its
                        // sources.
                        filename = g.ToString() + "\\" + Path.GetFileName(url);
                        var bitmapEnumerator = nlBitmap.GetEnumerator();
                        while (bitmapEnumerator.MoveNext())
                        {
                            XmlNode n = (XmlNode)bitmapEnumerator.Current;
                            XmlNode pathnode = n.Attributes.GetNamedItem("Source");
                            // CompareString with textCompare false is an ordinal, case-sensitive
                            // match, so a Source that differs from url only in letter case is not
                            // rewritten.
                            if (pathnode != null && Operators.CompareString(pathnode.InnerText, url, false) == 0)
                            {
                                // 同じファイルだったら名前を変更
                                m_SavedMediaSources.Add(new KeyValuePair<XmlNode, string>(n, url));
                                // The original path was recorded just above so that it can be put
                                // back after serialization.
                                pathnode.InnerText = filename;
                            }
                        }
                    }
                    XmlNode node = res.CreateElement("resource");
                    XmlAttribute f = res.CreateAttribute("filename");
                    f.InnerText = filename;
                    node.Attributes.Append(f);
                    // ビットマップの出力
                    GraphicsBitmapResource[] bitmaps = m_Cache.GetResources(url);
                    int j = checked(bitmaps.Length - 1);
                    for (int i = 0; i <= j; i = checked(i + 1))
                    {
                        // A source is written only if its bytes are in memory or its file exists;
                        // otherwise it is left out, and a resource can end up with no source
                        // children.
                        if (bitmaps[i].SourceData != null || File.Exists(bitmaps[i].Source))
                        {
                            // Sourceかリソースがあれば登録
                            XmlNode src = res.CreateElement("source");
                            // This GUID is both the guid attribute and the part name /guid that
                            // Read later looks up.
                            Guid gSrc = System.Guid.NewGuid();
                            XmlAttribute id = res.CreateAttribute("guid");
                            id.InnerText = gSrc.ToString();
                            src.Attributes.Append(id);
                            string srcurl = bitmaps[i].Source;
                            if (m_Generalize)
                            {
                                // ファイル名の汎用化
                                srcurl = g.ToString() + "\\" + Path.GetFileName(bitmaps[i].Source);
                            }

                            src.InnerText = srcurl;
                            byte[] buffer = bitmaps[i].SourceData;
                            if (buffer == null)
                            {
                                // The file is read only when SourceData is absent, so bitmaps
                                // loaded from a package round-trip without their original files.
                                buffer = File.ReadAllBytes(bitmaps[i].Source);
                            }
                            WriteBinary(z, "/" + gSrc.ToString(), buffer, "application/octet-stream");
                            node.AppendChild(src);
                        }
                    }
                    resources.AppendChild(node);
                }
                res.AppendChild(resources);
                WriteXML(z, "/resources.xml", res.OuterXml);
                ResXML = res.OuterXml;

                //オブジェクトのメディアファイル
                SaveMediaFiles(z, "//Layer//Video");

                // オーデオファイル
                XmlNode comp = m_Document.SelectSingleNode("Composition");
                string audioSource = null;
                //古いファイルの場合、AudioSource属性が無い可能性がある
                if (comp != null && comp.Attributes != null && comp.Attributes["AudioSource"] != null)
                {
                    // An empty value or a missing file removes the attribute from the live
                    // document, not just from the saved copy.
                    if ((string.IsNullOrEmpty(comp.Attributes["AudioSource"].Value)) ||
                        (!File.Exists(comp.Attributes["AudioSource"].Value)))
                    {
                        comp.Attributes.Remove(comp.Attributes["AudioSource"]);
                    }
                    else
                    {
                        audioSource = comp.Attributes["AudioSource"].Value;
                        // The part name is a slash, 32 hex digits and the lower-cased extension,
                        // so C:\music\Song.MP3 gives /{guid}.mp3, which ReadAudioFile later opens
                        // as a relative Uri.
                        string fileName = "/" + System.Guid.NewGuid().ToString("N") + Path.GetExtension(comp.Attributes["AudioSource"].Value).ToLower();
                        WriteFile(z, comp.Attributes["AudioSource"].Value, fileName);
                        comp.Attributes["AudioSource"].Value = fileName;
                    }
                }


                // ドキュメントの出力            
                string xml = ToXML();
                // The attributes hold part names only for ToXML; restoring them here keeps the
                // in-memory document pointing at local files after the save.
                if (audioSource != null)
                {
                    comp.Attributes["AudioSource"].Value = audioSource;
                }
                // Puts back both the generalized Bitmap sources and the video sources recorded
                // during this save.
                foreach (var saved in m_SavedMediaSources)
                {
                    saved.Key.Attributes["Source"].Value = saved.Value;
                }
                WriteXML(z, "/document.xml", xml);

                DocumentXML = xml;
                // サムネイルの出力
                if (m_Thumbnail != null)
                {
                    WriteBinary(z, "/thumbnail.png", m_Thumbnail, "image/png");
                }
            }

        }

        private void SaveMediaFiles(ZipPackage z, string nodeName)
        {
            // Only local files are handled here; a node whose Source is not on disk is removed
            // from the live document itself, not only from the saved copy.
            XmlNodeList nl = m_Document.SelectNodes(nodeName);
            foreach (XmlNode node in nl)
            {
                string strTemp = node.Attributes["Source"].Value;
                if (!File.Exists(strTemp))
                {
                    // 使用不可ファイルなのでノード削除
                    node.ParentNode.RemoveChild(node);
                    continue;
                }

                // Same naming scheme as the audio part: D:\v\Clip.MP4 becomes /{guid}.mp4.
                string fileName = "/" + System.Guid.NewGuid().ToString("N") + Path.GetExtension(strTemp).ToLower();
                WriteFile(z, strTemp, fileName);
                m_SavedMediaSources.Add(new KeyValuePair<XmlNode, string>(node, strTemp));
                node.Attributes["Source"].Value = fileName;
            }
        }

        /// <summary>
        /// ファイルを直接コピー
        /// </summary>
        /// <param name="z">zipファイル</param>
        /// <param name="srcFileName">コピー元ファイル</param>
        /// <param name="destFilename">コピー先ファイル</param>
        private void WriteFile(ZipPackage z, string srcFileName, string destFilename)
        {
            // The part is stored uncompressed with an empty content type, and the file bytes are
            // copied unchanged.
            PackagePart part = z.CreatePart(new Uri(destFilename, UriKind.Relative), "", CompressionOption.NotCompressed);
            using (FileStream input = new FileStream(srcFileName, FileMode.Open, FileAccess.Read))
            {
                using (Stream result = part.GetStream())
                {
                    CopyStream(input, result);
                }
            }
        }

        private static void CopyStream(Stream inputStream, Stream outputStream)
        {
            inputStream.CopyTo(outputStream);
        }

        private void WriteXML(ZipPackage z, string filename, string xml)
        {
            // UTF8.GetBytes emits no byte-order mark, so the part starts directly with the XML
            // text.
            WriteBinary(z, filename, System.Text.Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        private void WriteBinary(ZipPackage z, string filename, byte[] b, string mime)
        {
            // CreatePart throws if the name already exists in the package; names here are either
            // fresh GUIDs or fixed names written once per save.
            using (Stream s = z.CreatePart(new Uri(filename, UriKind.Relative), mime).GetStream())
            {
                s.Write(b, 0, b.Length);
            }
        }
    }
}
