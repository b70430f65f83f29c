using System.Drawing;

namespace MB.Properties
{
    /// <summary>
    /// The program's resources, embedded beside this file. nortarix.ico is a blank placeholder for
    /// the product icon, which the repository does not hold.
    /// </summary>
    internal static class Resources
    {
        internal static Icon nortarix
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("MB.Properties.nortarix.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
