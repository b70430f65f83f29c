using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VZUtils
{
    /// <summary>
    /// File and folder helpers.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// True when path names an existing file; false for null or empty input.
        /// </summary>
        public static bool IsFileExist(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Creates the folder (and its parents) when it is missing.
        /// </summary>
        public static void CreateFolderIfNotExist(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        /// <summary>
        /// A path in folder, not yet taken, named by the current time: yyyyMMddHHmmssfff_suffix.ext
        /// (a counter is added while the name exists).
        /// </summary>
        public static string CreateTimeFilePath(string folder, string suffix, string ext)
        {
            CreateFolderIfNotExist(folder);
            var prefix = folder.EndsWith("\\") || folder.EndsWith("/") ? folder : folder + Path.DirectorySeparatorChar;
            var name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + suffix;
            ext = "." + (ext ?? "").TrimStart('.');
            var path = prefix + name + ext;
            for (var i = 1; File.Exists(path); i++)
            {
                path = prefix + name + "_" + i + ext;
            }
            return path;
        }

        /// <summary>
        /// Full paths of the files directly in folder whose extension (with its dot) is one of exts;
        /// an empty list when the folder is missing or unreadable.
        /// </summary>
        public static List<string> SearchFilesByExts(string folder, params string[] exts)
        {
            try
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return new List<string>();
                }
                return Directory.GetFiles(folder)
                    .Where(f => exts == null || exts.Length == 0 || exts.Any(e => string.Equals(Path.GetExtension(f), e, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }
            catch
            {
                return new List<string>();
            }
        }

        public static bool IsFolderExist(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Deletes a file, or a folder (with its contents when recursive); nothing when neither exists.
        /// </summary>
        public static void Delete(string path, bool recursive)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
            else if (File.Exists(path))
                File.Delete(path);
        }
    }
}
