using System;
using System.IO;
using System.Xml.Serialization;

namespace VZUtils
{
    /// <summary>
    /// XML persistence of settings objects through XmlSerializer.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// Reads an object of type t from path; null when the file is missing or unreadable.
        /// </summary>
        public static object LoadXml(string path, Type t)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                using (var stream = File.OpenRead(path))
                {
                    return new XmlSerializer(t).Deserialize(stream);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes o to path, creating its folder when createFolder is set; false when it fails
        /// (or throws, when throwOnError is set).
        /// </summary>
        public static bool SaveXml(string path, object o, bool createFolder, bool throwOnError)
        {
            try
            {
                var folder = Path.GetDirectoryName(path);
                if (createFolder && !string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(o.GetType()).Serialize(stream, o);
                }
                return true;
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                return false;
            }
        }
    }
}
