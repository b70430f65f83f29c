/*
 * Wraps an XmlDocument whose root element must be Composition with integer Width and Height
 * attributes. The stream, string and XmlDocument constructors all end in Init(), which finds that
 * node and copies its size into the inherited width and height fields, throwing GraphicsException
 * if any of the three is missing. The same in-memory document is later hashed by CreateSignature
 * and written out by ToXML and Save.
 */
using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
    public class GraphicsDocumentXML : GraphicsDocument
    {
        /// <summary>
        /// One SHA-256 instance is shared by all documents, so CreateSignature locks on it: a
        /// HashAlgorithm keeps internal state during ComputeHash and cannot serve two threads at
        /// once.
        /// </summary>
        private static HashAlgorithm m_Hash = SHA256.Create();
        /// <summary>
        /// 内部ドキュメント
        /// </summary>
        protected XmlDocument m_Document;
        private XmlNode m_Composition;

        /// <summary>
        /// コンポジションの定義ノード
        /// </summary>
        public XmlNode CompositionElement
        {
            get { return m_Composition; }
        }

        /// <summary>
        /// XMLストリームから初期化
        /// </summary>
        /// <param name="s">ストリーム</param>
        public GraphicsDocumentXML(Stream s)
        {
            // Disposing the reader also closes the caller's stream s.
            using (var sr = new StreamReader(s))
            {
                string buf = sr.ReadToEnd();
                m_Document = new XmlDocument();
                Init(buf);
            }
        }

        /// <summary>
        /// XMLの文章から初期化
        /// </summary>
        /// <param name="xml">XML文章</param>
        public GraphicsDocumentXML(string xml)
        {
            m_Document = new XmlDocument();
            Init(xml);
        }

        /// <summary>
        /// XMLドキュメントから初期化
        /// </summary>
        /// <param name="x">XMLドキュメント</param>
        public GraphicsDocumentXML(XmlDocument x)
        {
            m_Document = x;
            Init();
        }

        /// <summary>
        /// デフォルトのコンストラクタ
        /// </summary>
        public GraphicsDocumentXML()
        {
            // Init is not called here, so CompositionElement stays null and the size fields keep
            // their defaults until content is loaded.
            m_Document = new XmlDocument();
        }

        /// <summary>
        /// XMLの文章からの初期化の内部実装
        /// </summary>
        /// <param name="xml">XML文章</param>
        protected void Init(string xml)
        {
            m_Document.LoadXml(xml);
            Init();
        }

        /// <summary>
        /// ドキュメントの署名を作る
        /// </summary>
        public string CreateSignature()
        {
            lock (m_Hash)
            {
                // The hash covers the exact OuterXml text, so any change in attributes, order or
                // whitespace gives a different signature; a 32-byte digest always encodes to 44
                // Base64 characters.
                byte[] buf = Encoding.UTF8.GetBytes(m_Document.OuterXml);
                return System.Convert.ToBase64String(m_Hash.ComputeHash(buf));
            }
        }
        /// <summary>
        /// 初期化
        /// </summary>
        /// <remarks>ドキュメントの初期化</remarks>
        protected void Init()
        {
            // The search starts at the document node, so this matches only a root element named
            // Composition, not one nested deeper.
            m_Composition = m_Document.SelectSingleNode("Composition");
            if (m_Composition == null)
            {
                throw new GraphicsException("Invalid document format, missing Composition");
            }
            XmlNode w = m_Composition.Attributes.GetNamedItem("Width");
            if (w == null)
            {
                throw new GraphicsException("Invalid document format, missing Width");
            }
            // Conversions.ToInteger parses text such as "1920"; non-numeric text throws instead of
            // giving a default.
            m_Width = Conversions.ToInteger(w.InnerText);

            XmlNode h = m_Composition.Attributes.GetNamedItem("Height");
            if (h == null)
            {
                throw new GraphicsException("Invalid document format, missing Height");
            }
            m_Height = Conversions.ToInteger(h.InnerText);
        }

        /// <summary>
        /// XML文章にシリアライズ
        /// </summary>
        public string ToXML()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.NewLineHandling = NewLineHandling.Replace;
            // A plain StringWriter reports UTF-16, which XmlWriter would put in the XML
            // declaration; this writer reports UTF-8 so the declaration matches the bytes Save
            // writes.
            using (XmlWriter xw = XmlWriter.Create(new Utf8StringWriter(sb), setting))
            {
                m_Document.Save(xw);
            }
            return sb.ToString();
        }
        public virtual void Save(string szFilename)
        {
            string xml = ToXML();
            File.WriteAllText(szFilename, xml, System.Text.Encoding.UTF8);
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public Utf8StringWriter(StringBuilder sb) : base(sb) { }
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
