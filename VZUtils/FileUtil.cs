using System.IO;

namespace VZUtils
{
    public static class FileUtil
    {
        public static bool IsFolderExist(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateFolderIfNotExist(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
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
