/*
 * Permissive Validation: every title is reported visible and available, and recording a use does
 * nothing.
 */
namespace TaldeFen
{
    public class DefaultValidation : Validation
    {
        string uid = string.Empty;
        public DefaultValidation(string uid)
        {
            this.uid = uid;
        }
        public bool IsAvailable(NortaRixTitleFile file)
        {
            return true;
        }

        public bool IsVisible(NortaRixTitleFile file)
        {
            return true;
        }

        public void Use(NortaRixTitleFile file)
        {
        }
    }
}
