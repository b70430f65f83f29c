/*
 * A bridge object whose [NetFunc] methods are callable from the page's script. Each method
 * forwards to a public delegate field and does nothing while that field is null. The fields are
 * read at call time, so the host can assign or replace them at any point. Only AddDataSource
 * transforms its input; every other method passes its argument through unchanged.
 */
using Miniblink;
using VZUtils;

namespace MB
{
    public class JsAssetCallbackProxy
    {
        public CloseFormCallback closeFormCallback;
        public OpenSmPersonalCallback openSmPersonalCallback;

        public AddDataSourceCallback addDataSourceCallback;
        public ShowMaterialDetailCallback showMaterialDetailCallback;
        public SetSwitchEthernetCallback setSwitchEthernetCallback;
        public SetFormSizeCallback setFormSizeCallback;
        public BindServiceCallback bindServiceCallback;
        public RestartClientCallback restartClientCallback;
        public SaveNotRestatClientCallback saveNotRestatClientCallback;
        public SetFormStyleCallback setFormStyleCallback;
        public LogoutCallback logoutCallback;

        [NetFunc()]
        public void CloseSmPersonal()
        {
            // Forwards to closeFormCallback; there is no field named after this method.
            closeFormCallback?.Invoke();
        }

        [NetFunc()]
        public void openSmPersonal()
        {
            openSmPersonalCallback?.Invoke();
        }

        [NetFunc()]
        public void AddDataSource(object json)
        {
            // Unlike the string parameters of the other methods, this value arrives untyped and is
            // converted to a JSON string before forwarding.
            string js = json.ObjectToJson();
            addDataSourceCallback?.Invoke(js);
        }

        [NetFunc()]
        public void ShowMaterialDetail(string json)
        {
            showMaterialDetailCallback?.Invoke(json);
        }

        [NetFunc()]
        public void SetSwitchEthernet(string json)
        {
            setSwitchEthernetCallback?.Invoke(json);
        }
        [NetFunc()]
        public void SetFormSize(string json)
        {
            setFormSizeCallback?.Invoke(json);
        }

        [NetFunc()]
        public void setFormStyle(string json)
        {
            setFormStyleCallback?.Invoke(json);
        }

        [NetFunc()]
        public void BindService()
        {
            bindServiceCallback?.Invoke();
        }
        [NetFunc()]
        public void RestartClient()
        {
            restartClientCallback?.Invoke();
        }

        [NetFunc()]
        public void SaveNotRestatClient()
        {
            saveNotRestatClientCallback?.Invoke();
        }

        [NetFunc()]
        public void Logout()
        {
            logoutCallback?.Invoke();
        }

        public OpenUrlOnBroswerCallback openUrlOnBroswerCallback;
        [NetFunc()]
        public void openInvoicePdf(string url)
        {
            // The url goes unchanged to openUrlOnBroswerCallback; nothing checks what it points
            // to.
            openUrlOnBroswerCallback?.Invoke(url);
        }
        
    }
}
