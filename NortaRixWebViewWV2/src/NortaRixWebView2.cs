/*
 * Wraps the WinForms WebView2 control so callers can register .NET host objects, define JavaScript
 * wrapper functions and run scripts before the browser core exists. Until
 * CoreWebView2InitializationCompleted fires, registrations and scripts are parked in three string
 * sets. The completion handler sets the interlocked flag and calls ExecWaits, which installs the
 * parked host objects and turns every parked string into a script run on each new document. After
 * that point the same calls act on the live core directly. RegisterObj must run for a name before
 * BindFunction uses it, since BindFunction reads the object from BoundObjDictionary.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using NortaRix.WebView.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NortaRix.WebView.WV2
{
    public class NortaRixWebView2 : Microsoft.Web.WebView2.WinForms.WebView2, IBrowser
    {
        public event EventHandler<string> OnRegisterObjectSuccess;
        /// <summary>
        /// Held as a long so Interlocked can read and swap it; 1 means the core has finished
        /// initializing, 0 means it has not.
        /// </summary>
        private long initialization = 0;
        public bool Initialization { get { return Interlocked.Read(ref initialization) == 1; } set { Interlocked.Exchange(ref initialization, value ? 1 : 0); } }
        private bool _DisableRefresh = false;
        public string Uri { get; private set; }
        public ConcurrentDictionary<string, object> BoundObjDictionary { get; private set; } = [];
        /// <summary>
        /// Names of host objects registered before initialization; the objects themselves stay in
        /// BoundObjDictionary and are looked up by name in ExecWaits.
        /// </summary>
        private HashSet<string> WaitRegsiterObjects = new HashSet<string>();
        /// <summary>
        /// Being sets, these queues store identical script strings only once.
        /// </summary>
        private HashSet<string> JsCodes = new HashSet<string>();
        private HashSet<string> FunctionCodes = new HashSet<string>();
        public NortaRixWebView2()
        {
            this.CoreWebView2InitializationCompleted += (sender, e) =>
            {
                Initialization = true;
                Thread.Sleep(500);
                ExecWaits(true);
            };
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

        private void ExecWaits(bool useCreate)
        {
            // Without a core nothing is flushed and the queues are kept as they are.
            if (CoreWebView2 == null) return;
            foreach (var obj in WaitRegsiterObjects)
            {
                // Each name is read back from BoundObjDictionary, and the document-created script
                // then exposes the proxy as a page global of the same name, e.g. app =
                // chrome.webview.hostObjects.app;.
                CoreWebView2.AddHostObjectToScript(obj, BoundObjDictionary[obj]);
                CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync($"{obj} = chrome.webview.hostObjects.{obj};");
            }
            WaitRegsiterObjects.Clear();
            // Queued scripts and then wrapper functions become document-created scripts, so they
            // run on every page loaded from now on; the returned tasks are not awaited.
            foreach (var js in JsCodes)
            {
                CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync($"{js}");
            }

            JsCodes.Clear();
            foreach (var js in FunctionCodes)
            {
                CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync($"{js}");
            }
            FunctionCodes.Clear( );
        }
        public void DisableRefresh()
        {
            _DisableRefresh = true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if(_DisableRefresh)
            {
                if(e.KeyCode == Keys.R)
                {
                    // Any of the four Ctrl tests being true counts as Ctrl held, so Ctrl+R is
                    // swallowed and never reaches the base handler.
                    var lctrl = (Control.ModifierKeys & Keys.LControlKey) == Keys.LControlKey;
                    var ctrlKey = (Control.ModifierKeys & Keys.ControlKey) == Keys.ControlKey;
                    var rctrl = (Control.ModifierKeys & Keys.RControlKey) == Keys.RControlKey;
                    var ctrl = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                    if (lctrl || ctrlKey || rctrl || ctrl)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // F5 is swallowed with or without modifiers.
                if(e.KeyCode == Keys.F5)
                {
                    e.Handled = true;
                    return;
                }
            }
            base.OnKeyDown(e);
        }
        public void DisableDebug()
        {
            CoreWebView2.Settings.AreDevToolsEnabled = false;
        }
        public void LoadUri(string uri)
        {
            // The string must be absolute or the Uri constructor throws UriFormatException; the
            // Uri property keeps the caller's original text.
            var sourceUri = new Uri(uri, UriKind.Absolute);
            Uri = uri;
            if(sourceUri.IsFile)
            {
                if(uri.IndexOf("?")>0)
                {
                    var split = uri.Split("?");
                    sourceUri = new UriBuilder(split[0]) { Query = split[1] }.Uri;
                }
            }
            Source = sourceUri;
        }
        public void ShowDevTools()
        {
            this.CoreWebView2.OpenDevToolsWindow();
        }
        public async Task<System.Drawing.Image> CapturePreview()
        {
            // Returns null before initialization instead of touching a missing core.
            if (Initialization == false) return null;
            using var ms = new MemoryStream();
            await CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, ms);
            ms.Position = 0;
            // GDI+ needs the source stream for the image's lifetime, so the image is copied into a
            // new Bitmap before the stream and the decoded image are disposed.
            using var img = System.Drawing.Image.FromStream(ms);
            return new System.Drawing.Bitmap(img);
        }
        public void BindFunction(string funcName, string objName, bool hasReturn = false, string objMethodName = null)
        {
            // With the defaults, funcName Save maps to method onSave, and if the object has no
            // such public method OnSave is tried; objName must already be registered and one of
            // the methods must exist, or the indexer or GetParameters throws.
            if (objMethodName == null) objMethodName = $"on{funcName}";
            var returnKeyword = hasReturn ? "return" : "";
            object bindObj = BoundObjDictionary[objName];
            var method = bindObj.GetType().GetMethod(objMethodName);
            if (method == null) method = bindObj.GetType().GetMethod(char.ToUpper(objMethodName[0]) + objMethodName[1..]);
            var parameterInfos = method.GetParameters();
            var paramsString = new StringBuilder();
            paramsString.Append("(");
            // One JavaScript parameter per .NET parameter, named by position.
            for (int i = 0; i < parameterInfos.Length; i++)
            {
                paramsString.Append($"param{i.ToString()}");
                paramsString.Append(",");
            }
            // Drops the trailing comma; with no parameters the builder holds only "(" and the list
            // ends up as "()".
            if (paramsString.Length > 2) paramsString.Remove(paramsString.Length - 1, 1);
            paramsString.Append(")");
            // For Save on object app with two parameters and hasReturn true this yields function
            // Save (param0,param1){return  chrome.webview.hostObjects.app.onSave(param0,param1)}.
            string funcNameStr = $" function {funcName} {paramsString.ToString()}{{{returnKeyword}  chrome.webview.hostObjects.{objName}.{objMethodName}{paramsString.ToString()}}}";
            Trace.WriteLine(funcNameStr);
            // After initialization the definition runs once in the current document only; before
            // it, the definition is queued and later installed for every new document.
            if(Initialization)
            {
                RunJsWhenPageLoaded(funcNameStr);
            }
            else
            {
                FunctionCodes.Add(funcNameStr);
            }
        }
        public void RegisterObj(string objName, object obj)
        {
            // TryAdd keeps the first object for a repeated name, yet after initialization the new
            // object is still handed to AddHostObjectToScript.
            BoundObjDictionary.TryAdd(objName, obj);
            if (Initialization)
            {
                CoreWebView2.AddHostObjectToScript(objName, obj);
                // The global is assigned in the current page now and, through the document-created
                // script, in every later page.
                RunJsWhenPageLoaded($"{objName} = chrome.webview.hostObjects.{objName};");
                CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync($"{objName} = chrome.webview.hostObjects.{objName};");
            }
            else
            {
                WaitRegsiterObjects.Add(objName);
            }
        }
        public async Task<bool> RunJs(string code)
        {
            // The code is stored in JsCodes on every call; entries there become document-created
            // scripts only if ExecWaits runs afterwards.
            JsCodes.Add(code);
            try
            {
                if (Initialization)
                {
                    // ExecuteScriptAsync returns JSON text, so only "true" or "false" convert; a
                    // script returning 1 yields "1", which fails to convert and gives false, as
                    // does any error or an uninitialized core.
                    var ret = await base.ExecuteScriptAsync(code);
                    if (string.IsNullOrEmpty(ret) || ret.ToString() == "null") return false;
                    try
                    {
                        return (bool)Convert.ChangeType(ret, typeof(bool));
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public void RunJsWhenPageLoaded(string code)
        {
            if (Initialization)
            {
                // The returned task is not awaited, so script errors are not observed here.
                this.ExecuteScriptAsync(code);
            }
            else
            {
                JsCodes.Add(code);
            }
        }
        public async Task<T> RunJsWithReturn<T>(string code)
        {
            JsCodes.Add(code);
            try
            {
                if (Initialization)
                {
                    // The JSON text goes through Convert.ChangeType: "42" becomes 42 for int,
                    // while a JavaScript string comes back with its quotes for T = string; failure
                    // or no initialization gives default(T).
                    var ret = await base.ExecuteScriptAsync(code);
                    try
                    {
                        return (T)Convert.ChangeType(ret, typeof(T));
                    }
                    catch
                    {
                        return default;
                    }
                }
                else
                {
                    return default;
                }
            }
            catch (Exception)
            {
                return default;
            }
        }
        public void UnRegisterObj(string objName)
        {
            // Before initialization nothing is removed, so the name stays in BoundObjDictionary
            // and in the pending set.
            if(Initialization==false)
            {
                return;
            }
            CoreWebView2.RemoveHostObjectFromScript(objName);
            BoundObjDictionary.TryRemove(objName,out _);
        }
        public Task ClearCacheAsync()
        {
            // With no core or profile there is nothing to clear, so a completed task is returned.
            if (CoreWebView2 == null) return Task.CompletedTask;
            if (CoreWebView2.Profile == null) return Task.CompletedTask;
            // The parameterless overload clears every kind of browsing data for the profile, not
            // only the cache.
            return CoreWebView2.Profile.ClearBrowsingDataAsync();
        }
    }
}
