/*
 * Handles a virtual set stored as a zip of several files. Package reads each path from disk and
 * compresses all of them into a new in-memory archive, and SaveOriginFile unzips the stored
 * content into named streams. ReadThumbnal searches a copy of the archive for its thumbnail.jpg,
 * and FilterMainFile picks the config.xml among the submitted paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using VZUtils;

namespace NortaRix.VZMPKG
{
    public class VirtualSetSource : IMaterialSource
    {
        public VZMPKGFile NortaRixTitleFile { get; private set; }

        public VirtualSetSource(VZMPKGFile file)
        {
            NortaRixTitleFile = file;
        }

        public Stream Package(string path)
        {
            // A single path goes through the same zip step as a list, so even one file is packaged
            // as a one-entry archive.
            return Package(new List<string>() { path });
        }

        public Stream Package(List<string> uriList)
        {
            var dict = new Dictionary<Uri, Stream>();

            foreach (var uri in uriList ?? new List<string>())
            {
                dict.Add(
                    (new Uri("/" + uri.GetLastSubPath(), UriKind.Relative)).CreatePartUri(),
                    new MemoryStream(File.ReadAllBytes(uri))
                    );
            }

            var stream = new MemoryStream();

            using (var zipStream = dict.CompressZip())
            {
                zipStream.CopyTo(stream);
            }

            stream.Position = 0;

            foreach (var item in dict)
            {
                try
                {
                    item.Value.Dispose();
                }
                catch { }
            }

            return stream;

        }

        public byte[] ReadThumbnal()
        {
            using (var s = saveZipStream())
            {
                // The match ignores case and checks only the end of each entry name, so
                // "sets/Thumbnail.JPG" is found as well. With several matches, the choice is left
                // to ReadFromZip.
                using (var stream = s.ReadFromZip(x => x.EndsWith("thumbnail.jpg", StringComparison.OrdinalIgnoreCase)))
                {
                    if (stream == null) throw new FileNotFoundException("找不到缩略图");
                    var result = (stream as MemoryStream).ToArray();

                    stream.Close();
                    return result;
                }
            }
        }

        public Dictionary<string, Stream> SaveOriginFile()
        {
            var result = new Dictionary<string, Stream>();
            foreach (var item in NortaRixTitleFile.Content.UnZip())
            {
                result.Add(item.Key.ToString(), item.Value);
            }
            return result;
        }


        private Stream saveZipStream()
        {
            MemoryStream stream = new MemoryStream();
            NortaRixTitleFile.Content.CopyTo(stream);

            stream.Position = 0;
            return stream;
        }

        public string FilterMainFile(List<string> uriList)
        {
            string xamlUri = "";
            // With two or more paths, exactly one must end in config.xml or it throws. A single
            // path is returned unchecked, and an empty list makes First throw.
            if (uriList.Count > 1) // 有多个文件
            {
                var xamls = uriList.Where(u => u.ToLower().EndsWith("config.xml", StringComparison.OrdinalIgnoreCase));
                if (xamls.Count() == 0) throw new FileNotFoundException("没有找到config.xml文件");
                if (xamls.Count() > 1) throw new Exception("请明确config.xml文件");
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
