using System.IO;

namespace VZUtils
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// True when path names an existing file; false for null or empty.
        /// </summary>
        public static bool IsFileExist(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
