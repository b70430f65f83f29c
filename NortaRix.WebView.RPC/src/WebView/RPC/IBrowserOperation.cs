/*
 * WV2RPCClient passes its implementation as the served object, and WV2RPCServer gets a proxy of
 * this interface to drive the browser remotely.
 */
using StreamJsonRpc;
using System.Threading.Tasks;
namespace NortaRix.WebView.RPC
{
    /// <summary>BrowserOperations</summary>
    public interface IBrowserOperation
    {
        /// <summary>同步属性(应用主线程->浏览器线程)</summary>
        void SetValue(string propertyValue, object value);

        /// <summary>同步属性(浏览器线程->应用主线程)</summary>
        Task<object> GetValue(string propertyValue);

        /// <summary>执行方法(任意线程T->浏览器线程)</summary>
        Task<object> ExecMethod(string methodName, object[] args);

        /// <summary>执行方法(任意线程T->浏览器UI线程TH)</summary>
        Task<object> ExecMethodOnUIThread(string methodName, object[] args);

        /// <summary>执行js脚本</summary>
        Task<bool> RunJS(string code);

        /// <summary>
        /// Returns nothing, so unlike RunJS it gives the caller no result to await.
        /// </summary>
        void RunJsWhenPageLoaded(string code);

        /// <summary>生成预览图</summary>
        Task<string> CapturePreview();
    }
}
