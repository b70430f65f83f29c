/*
 * Loads a file's whole content into a MemoryStream from one of three sources, tested in this
 * order: an existing local path, a non-file absolute URI fetched with WebClient, or a file URI.
 */
using System;
using System.IO;
using System.Net;

namespace VZUtils
{
    public static class StreamUtil
    {
        /// <summary>
        /// Reads the whole file named by a local path or URI into memory (position 0).
        /// </summary>
        public static MemoryStream ReadFromUri(this string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException(nameof(uri));
            if (File.Exists(uri))
                return new MemoryStream(File.ReadAllBytes(uri));
            Uri u;
            if (Uri.TryCreate(uri, UriKind.Absolute, out u) && !u.IsFile)
            {
                using (var client = new WebClient())
                {
                    return new MemoryStream(client.DownloadData(u));
                }
            }
            // u stays null when parsing fails, so a relative path is read as given.
            var path = u != null && u.IsFile ? u.LocalPath : uri;
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }
}
