/*
 * XAML title source: the title's files are stored in Content as a zip built here. Extraction
 * unzips that archive, writes the resources to a temp folder and returns the main XAML rewritten
 * to point at them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VZUtils;

namespace TaldeFen
{
    /// <summary>
    /// XAML字幕类,提供方法得到包装后的数据流
    /// </summary>
    internal class XamlTitleSource : ITitleSource
    {
        NortaRixTitleFile nortarixTitleFile;

        public XamlTitleSource(NortaRixTitleFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        /// <summary>
        /// 省略包装过程
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Stream Package(string path)
        {
            // A single path is packaged as a one-item list, so it must be the .xaml file itself,
            // and its Source attributes must reference no resources.
            return Package(new List<string>() { path });
        }

        public byte[] ReadThumbnal()
        {
            var zipStream = saveZipFile();
            var dll = ZipUtil.UnZip(zipStream);
            var xAMLFiles = XAMLFiles.CreateUnCompressPackage(dll);

            using (var stream = ZipUtil.ReadFromZip(zipStream, (path) => { return path.EndsWith(".xaml.jpg"); }))
            {
                // If no entry ending with .xaml.jpg comes back, FileNotFoundException is thrown.
                if (stream == null)
                {
                    throw new FileNotFoundException("找不到缩略图");
                }
                var bytes = (stream as MemoryStream).ToArray();
                stream.Close();
                return bytes;
            }
        }

        public Stream SaveOriginTitle()
        {
            var xAMLFiles = XAMLFiles.CreateUnCompressPackage(ZipUtil.UnZip(saveZipFile()));
            // The returned XAML points at files in a new temp folder, so it depends on those files
            // staying on disk.
            xAMLFiles.ReplaceSource();
            var stream = new MemoryStream();
            xAMLFiles.MainFile.Stream.CopyTo(stream);
            stream.Position = 0;
            xAMLFiles.Dispose();
            return stream;
        }

        public Stream Package(List<string> uriList)
        {
            var xAMLFiles = XAMLFiles.CreateCompressPackage(uriList);
            // Sources are reduced to bare names before zipping, so the stored main file refers to
            // resources by name only.
            xAMLFiles.ReplaceSource();
            var dict = new Dictionary<Uri, Stream>();
            // Each file is stored as a part named from PathUtil.GetLastSubPath of its URI;
            // Dictionary.Add throws if two files give the same part URI.
            xAMLFiles.AllXAMLFile.ForEach(f => { dict.Add(ZipUtil.CreatePartUri(new Uri("/" + PathUtil.GetLastSubPath(f.Uri), UriKind.Relative)), f.Stream); });
            var stream = new MemoryStream();
            using (Stream zipstream = ZipUtil.CompressZip(dict))
            {
                zipstream.CopyTo(stream);
            }
            stream.Position = 0;
            xAMLFiles.Dispose();
            xAMLFiles = null;
            return stream;
        }

        private Stream saveZipFile()
        {
            var stream = new MemoryStream();
            nortarixTitleFile.Content.CopyTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
