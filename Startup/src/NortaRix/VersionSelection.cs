using VZUtils;

namespace NortaRix
{
    /// <summary>
    /// The edition chosen in the picker (FrmSelectVersion).
    /// </summary>
    public class VersionSelection
    {
        /// <summary>
        /// Where a choice is kept: data\version_selection.cfg under the application-data folder.
        /// </summary>
        private static string PATH => Constant.ConfigDataDirectory + "\\version_selection.cfg";

        public VersionSelectType VersionSelectType { get; set; }

        /// <summary>
        /// The stored choice, or null when none is stored (or it cannot be read).
        /// </summary>
        public static VersionSelection LoadVersionSelection()
        {
            return XmlUtil.LoadXml(PATH, typeof(VersionSelection)) as VersionSelection;
        }
    }
}
