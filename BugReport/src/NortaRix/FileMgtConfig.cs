/*
 * Keeps one cached, process-wide instance of two folder paths stored as XML under the config data
 * folder. Load returns the cached instance, or else deserializes the file through XmlUtil. If that
 * yields null, a new instance with the default paths is used. Save replaces the cache and writes
 * the file, ignoring null.
 */
using System;
using System.Xml.Serialization;
using VZUtils;

namespace NortaRix
{
    /// <summary>
    /// Both paths default to Documents\nortarix\.
    /// </summary>
    public class FileMgtConfig
    {
        public string OldPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + Constant.ApplicationName + "\\";
        public string NewPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\" + Constant.ApplicationName + "\\";

        private FileMgtConfig() { }
        private static readonly string PATH = Constant.CONFIG_PATH_WITHOUT_SUFFIX + "\\data\\file_mgt.cfg";

        private static FileMgtConfig config;

        /// <summary>
        /// After the first call the file is not read again, so later edits on disk are seen only
        /// through Save.
        /// </summary>
        public static FileMgtConfig Load()
        {
            if (config != null)
            {
                return config;
            }
            config = XmlUtil.LoadXml(PATH, typeof(FileMgtConfig)) as FileMgtConfig;
            if (config == null)
            {
                config = new FileMgtConfig();
            }
            return config;
        }

        /// <summary>
        /// The cache is replaced before writing, so Load returns this instance even if the write
        /// fails.
        /// </summary>
        public static void Save(FileMgtConfig config)
        {
            if (config == null)
            {
                return;
            }
            FileMgtConfig.config = config;
            XmlUtil.SaveXml(PATH, config, true, false);
        }
    }
}
