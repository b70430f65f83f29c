/*
 * Abstract WinForms user control that exposes IWebView around an inner browser of type T. Derived
 * classes supply every event and operation; only Uri is forwarded to the wrapped browser here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace NortaRix.WebView.Interface
{
    public abstract class WebViewBaseControl<T> : UserControl, IWebView where T : IBrowser
    {
        /// <summary>
        /// A derived class must assign this before Uri is read, because Uri dereferences it
        /// directly and throws on null.
        /// </summary>
        protected T browser;

        /// <summary>
        /// Null when T's instance is not a Control, since the as-cast yields null instead of
        /// throwing.
        /// </summary>
        public Control Browser => browser as Control;

        public string Uri => browser.Uri;

        public abstract string Fixed { get; set; }

        public abstract event EventHandler<string> LoadUrlStart;
        public abstract event EventHandler OnInitialization;
        public abstract event EventHandler<string> LoadUrlEnd;
        public abstract event EventHandler<Exception> LoadUrlError;
        public abstract event EventHandler<CopyDataEventArgs> CopyDataEvent;
        public abstract event EventHandler<string> OnRequestSource;
        public abstract event EventHandler<Exception> OnConsoleError;
        public abstract event EventHandler<string> OnRegisterObjectSuccess;
        public abstract event EventHandler<PostMessageEventArgs> OnPostMessage;

        public abstract void BindFunction(string funcName, string objName, bool hasReturn = false, string objMethodName = null);
        public abstract void FireRequestSource(string url);
        public abstract void RegisterObj(string objName, object obj);
        public abstract Task<bool> RunJs(string code);
        public abstract void RunJsWhenPageLoaded(string code);
        /// <summary>
        /// The type parameter is named T2 because T already names the wrapped browser type.
        /// </summary>
        public abstract Task<T2> RunJsWithReturn<T2>(string code);
        public abstract void UnRegisterObj(string objName);
        public abstract Task<bool> SetProxy(string address);
        public abstract void LoadUri(string uri);
        public abstract Task ClearCacheAsync();
        public abstract Task<Image> CapturePreview();
    }
}
