/*
 * Abstract WinForms form that implements IWebView around a wrapped IWebView and forwards its Uri;
 * derived forms supply the events and operations. IsAlive and SafeInvoke apply SafeInvoker's
 * checks to the form itself. A worker thread can therefore post UI work that is skipped once the
 * form is disposed or has no handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace NortaRix.WebView.Interface
{
    public abstract class WebViewBaseForm : Form, IWebView
    {
        /// <summary>
        /// Typed as IWebView, not a generic parameter as in the control base; a derived form must
        /// set it before Uri is read.
        /// </summary>
        protected IWebView browser;

        public Control Browser => browser as Control;

        public string Uri => browser.Uri;


        public bool IsAlive()
        {
            return SafeInvoker.IsWVAlive(this);
        }

        /// <summary>
        /// From a worker thread this blocks until the action finishes on the UI thread; on the UI
        /// thread it runs inline.
        /// </summary>
        public void SafeInvoke(Action a)
        {
            SafeInvoker.WVSafeInvoke(this, a);
        }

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
        public abstract Task<T2> RunJsWithReturn<T2>(string code);
        public abstract void UnRegisterObj(string objName);
        public abstract Task<bool> SetProxy(string address);
        public abstract void LoadUri(string uri);
        public abstract Task ClearCacheAsync();
        public abstract Task<Image> CapturePreview();
    }
}
