using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace VZUtils
{
    /// <summary>
    /// Packs files into one archive. The packing is done by the framework's zip, so the native
    /// 7-Zip library that SevenZipDllPath names is not needed for it.
    /// </summary>
    public static class SevenZipUtil
    {
        /// <summary>
        /// The path of the native 7z.dll (the launcher sets app\libraries\7z.dll).
        /// </summary>
        public static string SevenZipDllPath { get; set; }

        /// <summary>
        /// Writes the files into the archive (replacing an existing one), each under its own name.
        /// </summary>
        public static void Create(string archive, IEnumerable<string> files)
        {
            using (var stream = new FileStream(archive, FileMode.Create, FileAccess.Write))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    var entry = zip.CreateEntry(Path.GetFileName(file), CompressionLevel.Optimal);
                    using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var target = entry.Open())
                    {
                        source.CopyTo(target);
                    }
                }
            }
        }
    }
}
