/*
 * Handles XAML subtitles packaged as a zip of XAML files, through the XAMLFiles helper. Package
 * builds a XAMLFiles set from the given paths, calls ReplaceSource and zips every file under its
 * last path segment. SaveOriginFile unpacks the stored zip into a XAMLFiles set, calls
 * ReplaceSource and hands back each file's stream by its Uri. ReadThumbnal reads the entry ending
 * in .xaml.jpg from a copy of the stored zip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    internal class XamlTitleSource : IMaterialSource
    {

        VZMPKGFile nortarixTitleFile;

        public XamlTitleSource(VZMPKGFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        /// <summary>
        /// A lone path is routed through the list overload, so it gets the same XAMLFiles
        /// packaging.
        /// </summary>
        public Stream Package(string path)
        {
            return Package(new List<string>() { path });
        }

        public byte[] ReadThumbnal()
        {
            var u = saveZipFile();
            XAMLFiles.CreateUnCompressPackage(u.UnZip());

            // The suffix test is case-sensitive: an entry ending in ".XAML.JPG" is not matched and
            // leads to the FileNotFoundException below.
            using (var stream = u.ReadFromZip(x => x.EndsWith(".xaml.jpg")))
            {
                if (stream == null) throw new FileNotFoundException("找不到缩略图");
                var result = (stream as MemoryStream).ToArray();

                stream.Close();

                return result;
            }
        }

        public Dictionary<string, Stream> SaveOriginFile()
        {
            var title = XAMLFiles.CreateUnCompressPackage(saveZipFile().UnZip());
            title.ReplaceSource();
            var stream = new MemoryStream();

            title.MainFile.Stream.CopyTo(stream);
            stream.Position = 0;

            // The caller closes each stream after writing it out.
            Dictionary<string, Stream> result = new Dictionary<string, Stream>();
            title.AllXAMLFile.ForEach(f =>
            {
                result.Add(f.Uri, f.Stream);
            });
            return result;
        }

        public Stream Package(List<string> uriList)
        {
            XAMLFiles title = XAMLFiles.CreateCompressPackage(uriList);
            title.ReplaceSource();

            Dictionary<Uri, Stream> dict = new Dictionary<Uri, Stream>();
            title.AllXAMLFile.ForEach(f =>
            {
                dict.Add(
                    (new Uri("/" + f.Uri.GetLastSubPath(), UriKind.Relative)).CreatePartUri(),
                    f.Stream
                    );
            });


            var stream = new MemoryStream();

            using (var zipStream = dict.CompressZip())
            {
                zipStream.CopyTo(stream);
            }

            // title is disposed only after the archive has been copied out, because dict refers to
            // the streams of its files.
            stream.Position = 0;

            title.Dispose();
            title = null;

            return stream;
        }

        private Stream saveZipFile()
        {
            MemoryStream stream = new MemoryStream();
            nortarixTitleFile.Content.CopyTo(stream);

            stream.Position = 0;
            return stream;
        }

        public string FilterMainFile(List<string> uriList)
        {
            string xamlUri = "";
            // With two or more paths, exactly one must end in .xaml (compared in lower case). A
            // single path is returned as is, and an empty list makes First throw.
            if (uriList.Count > 1) // 有多个文件
            {
                var xamls = uriList.Where(u => u.ToLower().EndsWith(".xaml"));
                if (xamls.Count() == 0) throw new FileNotFoundException("没有找到.xaml字幕文件");
                if (xamls.Count() > 1) throw new Exception("请明确.xaml字幕文件");
                xamlUri = xamls.First();

            }
            else
            {
                xamlUri = uriList.First();
            }

            return xamlUri;
        }
    }
}
