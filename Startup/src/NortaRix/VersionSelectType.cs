/*
 * Defines the two version choices, Normal and ECommerce, as an enum.
 */
using System.Windows.Forms;


namespace NortaRix
{
    public enum VersionSelectType
    {
        Normal,
        ECommerce
    }


}
