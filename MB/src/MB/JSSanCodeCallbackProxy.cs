/*
 * Exposes ScanOK to page script, passing the string to callback when set.
 */
using Miniblink;

namespace MB
{
    public class JsSanCodeCallbackProxy
    {
        public ScanOKHandler callback;

        [NetFunc()]
        public void ScanOK(string info)
        {
            callback?.Invoke(info);
        }
    }
}
