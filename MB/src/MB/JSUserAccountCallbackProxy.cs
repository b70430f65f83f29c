/*
 * A script-callable bridge for the user-account page. Each [NetFunc] method forwards its argument
 * to the matching delegate field and is a no-op while that field is null.
 */
using Miniblink;

namespace MB
{
    public class JsUserAccountCallbackProxy
    {
        public JsUserAccountCallback callback;

        public SetFormSizeCallback setFormSizeCallback;

        public SetFormStyleCallback setFormStyleCallback;

        public CloseFormCallback closeFormCallback;
        [NetFunc()]
        public void CloseSmPersonal()
        {
            closeFormCallback?.Invoke();
        }

        [NetFunc()]
        public void SetUserAccountInfo(string info)
        {
            // An explicit null check, equivalent to the ?.Invoke used elsewhere.
            if (callback != null)
            {
                callback(info);
            }
        }
        
        [NetFunc()]
        public void setFormStyle(string json)
        {
            setFormStyleCallback?.Invoke(json);
        }
        [NetFunc()]
        public void SetFormSize(string json)
        {
            setFormSizeCallback?.Invoke(json);
        }
    }
}
