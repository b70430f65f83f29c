/*
 * Loads WPF title controls from XAML markup. LoadXAML strips x:Class from the root element,
 * requires an STA thread, and parses with XamlReader, optionally with a base URI.
 * RemoveXClassAttributes returns a new, rewound MemoryStream. FilterStream rewrites
 * vMixTitleLibrary to NortaRix.Title and returns UTF-8 bytes.
 */
using System;
using static NortaRix.WPFTitle.Helper;
using System.Xml;
using NortaRix.WPFTitle;
using System.Windows.Markup;
using System.Windows.Controls;
using System.IO;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// 使用vmix语法写的字幕渲染
    /// </summary>
    public abstract class XAMLWPFTitle : WPFTitle
    {
        public static UserControl LoadXAML(Stream stream, string baseUri)
        {
            // The null check comes before the stream is parsed.
            if (stream == null) { throw new IOException("流为空"); }
            // XamlReader rejects loose markup that carries x:Class, so the attribute is removed
            // first.
            stream = RemoveXClassAttributes(stream);

            // XamlReader builds WPF elements, which need an STA thread. This check runs only after
            // the stream has been parsed.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
            {
                throw new Exception("请在STA线程调用");
            }
            if(!string.IsNullOrEmpty(baseUri))
            {
                var xamlParseData = new ParserContext();
                xamlParseData.BaseUri = ToBaseUri(baseUri);
                // If the root element is not a UserControl, the as cast yields null.
                return XamlReader.Load(stream, xamlParseData) as UserControl;
            }
            else
            {
                return XamlReader.Load(stream) as UserControl;
            }
        }

        public static Stream RemoveXClassAttributes(string filePath)
        {
            using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            return RemoveXClassAttributes(fs);
        }

        public static Stream RemoveXClassAttributes(Stream xmlStream)
        {
            var input = new MemoryStream();

            var xmldoc = new XmlDocument();
            xmldoc.Load(xmlStream);
            // The loop runs backwards so that RemoveAt does not shift the attributes that are
            // still unchecked.
            for (var i = xmldoc.DocumentElement.Attributes.Count - 1; i >= 0; i--)
            {
                // The match is on the literal prefixed name, so only an attribute written exactly
                // as x:Class is removed.
                if (xmldoc.DocumentElement.Attributes[i].Name == "x:Class")
                {
                    xmldoc.DocumentElement.Attributes.RemoveAt(i);
                }
            }
            xmldoc.Save(input);
            // The stream is rewound so that XamlReader reads from the start.
            input.Position = 0;
            return input;
        }


        protected static Stream FilterStream(string filePath)
        {
            {
                using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                using var sr = new StreamReader(filePath);
                var content = sr.ReadToEnd();

                // 进行替换操作
                content = content.Replace("vMixTitleLibrary", "NortaRix.Title");

                // 将替换后的内容写入内存流
                var resultStream = new MemoryStream();
                // The text is always re-encoded as UTF-8 without a BOM, whatever the file's
                // original encoding.
                var byteArray = System.Text.Encoding.UTF8.GetBytes(content);
                resultStream.Write(byteArray, 0, byteArray.Length);
                resultStream.Position = 0;
                return resultStream;
            }

        }
    }
}
