/*
 * Exposes SetResult to page script, forwarding the string to callback when set.
 */
using Miniblink;

namespace MB
{
    public class LetterCallbackProxy
    {
        public JsLetterCallback? callback;

        [NetFunc()]
        public void SetResult(string json)
        {
            callback?.Invoke(json);
        }
    }
}
