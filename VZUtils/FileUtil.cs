using System.IO;

namespace VZUtils
{
    /// <summary>
    /// File system helpers.
    /// </summary>
    public static class FileUtil
    {
        /// <summary>
        /// False for a null or empty path.
        /// </summary>
        public static bool IsFileExist(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
