namespace VZUtils
{
    public static class PathUtil
    {
        /// <summary>
        /// The last segment of a path or URI, after its last '/' or '\'.
        /// </summary>
        public static string GetLastSubPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }
    }
}
