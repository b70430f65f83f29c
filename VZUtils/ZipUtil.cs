using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace VZUtils
{
    /// <summary>
    /// Zip archives as OPC packages (System.IO.Packaging): entries are part URIs such as "/a.png".
    /// </summary>
    public static class ZipUtil
    {
        private const string PartContentType = "application/octet-stream";

        public static Uri CreatePartUri(this Uri uri)
        {
            return PackUriHelper.CreatePartUri(uri);
        }

        /// <summary>
        /// Zips each stream under its part URI; the result is a new stream at position 0.
        /// </summary>
        public static Stream CompressZip(this Dictionary<Uri, Stream> parts)
        {
            var result = new MemoryStream();
            using (var package = Package.Open(result, FileMode.Create, FileAccess.ReadWrite))
            {
                foreach (var kv in parts)
                {
                    var part = package.CreatePart(kv.Key, PartContentType, CompressionOption.Normal);
                    using (var partStream = part.GetStream(FileMode.Create, FileAccess.Write))
                    {
                        if (kv.Value.CanSeek)
                            kv.Value.Position = 0;
                        kv.Value.CopyTo(partStream);
                    }
                }
            }
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Every part of the zip in a MemoryStream of its own, keyed by part URI.
        /// </summary>
        public static Dictionary<Uri, Stream> UnZip(this Stream zip)
        {
            var result = new Dictionary<Uri, Stream>();
            zip.Position = 0;
            using (var package = Package.Open(zip, FileMode.Open, FileAccess.Read))
            {
                foreach (var part in package.GetParts())
                {
                    result.Add(part.Uri, Copy(part));
                }
            }
            return result;
        }

        /// <summary>
        /// The part named partName ("/thumbnail.png"), or null when the zip lacks it.
        /// </summary>
        public static Stream ReadFromZip(this Stream zip, string partName)
        {
            var uri = new Uri(partName, UriKind.Relative).CreatePartUri();
            return ReadFromZip(zip, name => PackUriHelper.ComparePartUri(new Uri(name, UriKind.Relative), uri) == 0);
        }

        /// <summary>
        /// The first part whose name matches, or null.
        /// </summary>
        public static Stream ReadFromZip(this Stream zip, Func<string, bool> match)
        {
            zip.Position = 0;
            using (var package = Package.Open(zip, FileMode.Open, FileAccess.Read))
            {
                foreach (var part in package.GetParts())
                {
                    if (match(part.Uri.ToString()))
                        return Copy(part);
                }
            }
            return null;
        }

        private static MemoryStream Copy(PackagePart part)
        {
            var stream = new MemoryStream();
            using (var partStream = part.GetStream(FileMode.Open, FileAccess.Read))
            {
                partStream.CopyTo(stream);
            }
            stream.Position = 0;
            return stream;
        }
    }
}
