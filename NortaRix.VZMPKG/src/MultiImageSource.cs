/*
 * Handles a set of images stored as one zip. Package reads each given file from disk and
 * compresses them into a new in-memory archive, and SaveOriginFile unzips the stored content into
 * a name-to-stream dictionary. ReadThumbnal picks the middle-numbered image of that set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class MultiImageSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public MultiImageSource(VZMPKGFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        public string FilterMainFile(List<string> urlList)
        {
            return null;
        }

        public Stream Package(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path为nul或空");

            return path.ReadFromUri();
        }

        public Stream Package(List<string> uriList)
        {
            var dict = new Dictionary<Uri, Stream>();

            // A null list yields an empty archive. Two paths with the same last segment map to the
            // same part Uri and make Add throw.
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

            // Each per-file stream is disposed once the archive has been copied out; dispose
            // errors are ignored.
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
            // The middle index is half the entry count. With 6 entries val is 3, so the entry
            // whose file name without extension reads as 3 (say "3.png") is returned. If no name
            // matches, the result is an empty array.
            int val = SaveOriginFile().Count / 2;
            int temp;
            foreach (var item in SaveOriginFile())
            {
                if (Path.GetFileNameWithoutExtension(item.Key).TryGetDigit(out temp) && temp == val)
                {
                    //返回中间数的图片 当做缩略图
                    return (item.Value as MemoryStream).ToArray();
                }
            }
            return new byte[0];

        }

        public Dictionary<string, Stream> SaveOriginFile()
        {
            var result = new Dictionary<string, Stream>();
            foreach (var item in nortarixTitleFile.Content.UnZip())
            {
                result.Add(item.Key.ToString(), item.Value);
            }
            return result;
        }
    }
}
