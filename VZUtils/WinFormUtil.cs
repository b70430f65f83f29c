using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace VZUtils
{
    /// <summary>
    /// Windows Forms helpers.
    /// </summary>
    public static class WinFormUtil
    {
        /// <summary>
        /// Makes icon the one every form without its own icon shows, by replacing the framework's
        /// default form icon (a private static field, named differently in .NET and Mono).
        /// </summary>
        public static void SetFormDefaultIcon(Icon icon)
        {
            foreach (var name in new[] { "defaultIcon", "default_icon" })
            {
                var field = typeof(Form).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
                if (field != null && field.FieldType == typeof(Icon))
                {
                    field.SetValue(null, icon);
                    return;
                }
            }
        }
    }
}
