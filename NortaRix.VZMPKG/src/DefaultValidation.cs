/*
 * A Validation that lets everything through: both IsAvailable overloads and IsVisible always
 * return true, and Use does nothing, so checks against it never block a package.
 */
namespace NortaRix.VZMPKG
{
    public class DefaultValidation : Validation
    {
        private string uid = string.Empty;
        public DefaultValidation(string uid) { this.uid = uid; }

        public bool IsAvailable(VZMPKGFile file)
        {
            return true;
        }

        public bool IsAvailable(HeadInfo head)
        {
            return true;
        }

        public bool IsVisible(VZMPKGFile file)
        {
            return true;
        }

        public void Use(VZMPKGFile file)
        {
            //Do nothings
        }
    }
}
