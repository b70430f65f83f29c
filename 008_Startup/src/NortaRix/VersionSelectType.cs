/*
 * Names the two editions the user can pick from.
 */
namespace NortaRix
{
    public enum VersionSelectType
    {
        Normal,
        ECommerce,
    }
}
