/*
 * Declares void callback delegate types: most take a single string, usually named json but also
 * url, info or userInfo, while CloseForm, BindService, SaveNotRestatClient, RestartClient, Logout
 * and OpenSmPersonal callbacks take no arguments.
 */
using MB;
using Miniblink;
using VZUtil;
using WindowStartup;
using static Miniblink.myblink;

namespace MB
{
    public delegate void AddDataSourceCallback(string json);
    public delegate void SetFormStyleCallback(string json);
    public delegate void SetFormSizeCallback(string json);
    public delegate void CloseFormCallback();
    public delegate void BindServiceCallback();
    public delegate void SetSwitchEthernetCallback(string json);
    public delegate void SaveNotRestatClientCallback();
    public delegate void RestartClientCallback();
    /// <summary>
    /// ScanOKHandler is the only delegate here named as a handler rather than a callback.
    /// </summary>
    public delegate void ScanOKHandler(string info);
    public delegate void ShowMaterialDetailCallback(string json);
    public delegate void LogoutCallback();
    public delegate void OpenUrlOnBroswerCallback(string url);
    public delegate void JsLetterCallback(string json);
    public delegate void OpenSmPersonalCallback();
    public delegate void JsUserAccountCallback(string userInfo);

}
