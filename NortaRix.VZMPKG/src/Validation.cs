/*
 * Checks VZMPKGFile consults for visibility and availability, and Use, called before extraction.
 */
namespace NortaRix.VZMPKG
{
    public interface Validation
    {
        bool IsVisible(VZMPKGFile file);
        bool IsAvailable(VZMPKGFile file);
        bool IsAvailable(HeadInfo head);
        void Use(VZMPKGFile file);
    }


}
