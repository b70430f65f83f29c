/*
 * Carries out browser operations requested over RPC against the hosted WebView and the form that
 * owns it. WV and Form start unset and are filled in by Form1 after it builds its browser control,
 * so calls made before then return empty or default results. Work that touches the control is
 * marshalled to its UI thread with BeginInvoke, Invoke or WVSafeInvoke. Property and method access
 * on the form goes through ReflectionUtil by name, and reflection failures are logged and rethrown
 * to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using VZUtils;
using NortaRix.WebView.WV2;
using NortaRix.Log.Serilog;
using NortaRix.WebView.Interface;
using NortaRix.WebView.RPC;
using System.IO;
using System.Windows.Forms;

namespace NortaRix.WebView.WV2.Process
{
    public sealed class BrowserOperationImpl : IBrowserOperation
    {
        private static global::Serilog.ILogger logger => SLog.Logger;

        public IWebView WV { get; set; }
        public Form1 Form { get; set; }

        public BrowserOperationImpl(IWebView wv)
        {
            WV = wv;
        }

        /// <summary>
        /// Returns "" when WV is unset or is not a Control, and null when the capture yields no
        /// image. Otherwise it returns the captured image encoded as PNG and then Base64.
        /// </summary>
        public async Task<string> CapturePreview()
        {
            if (WV == null)
            {
                return "";
            }
            if (WV is Control control)
            {
                Task<System.Drawing.Image> captureResult = null;

                // The capture is started on the control's UI thread. The delegate stores the
                // returned task in captureResult so this method can await it afterwards.
                var invokeResult = control.BeginInvoke(new Func<Task<System.Drawing.Image>>(() =>
                {
                    return captureResult = WV.CapturePreview();
                }));
                // Awaiting the wait handle resumes once the UI thread has run the delegate. By
                // then captureResult is set, unless WV.CapturePreview threw.
                var task = invokeResult.AsyncWaitHandle.ToTask();
                await task;
                if (captureResult != null)
                {
                    await captureResult;
                    var image = captureResult.Result;
                    if (image != null)
                    {
                        // The image is disposed once it has been encoded.
                        using (image)
                        {
                            using (var stream = new System.IO.MemoryStream())
                            {
                                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                stream.Position = 0;
                                return Convert.ToBase64String(stream.ToArray());
                            }
                        }
                    }
                }
                return null;
            }
            return "";
        }

        /// <summary>
        /// 执行Form上的方法
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public Task<object> ExecMethod(string methodName, object[] args)
        {
            // Runs the named Form method on the calling thread, not the UI thread, and wraps its
            // return value in a completed task. Returns null when Form is unset.
            if (Form == null)
            {
                return System.Threading.Tasks.Task.FromResult<object>(null);
            }
            try
            {
                return System.Threading.Tasks.Task.FromResult<object>(ReflectionUtil.Exec(Form, methodName, args));
            }
            catch (System.Exception ex)
            {
                // Logs with the method name before rethrowing, so the failure still reaches the
                // caller.
                logger.Error(ex, "ExecMethod::" + methodName);
                throw ex;
            }
        }

        /// <summary>
        /// 执行Form上的方法并发网UI线程
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public Task<object> ExecMethodOnUIThread(string methodName, object[] args)
        {
            object result;
            // Returns null when WV or Form is unset, or when WV is not a Control.
            if (WV == null)
            {
                return Task.FromResult<object>(null);
            }
            if (Form == null)
            {
                return Task.FromResult<object>(null);
            }

            if (WV is Control control)
            {
                result = null;
                try
                {
                    // Invoke blocks until the UI thread has run the reflection call, so result
                    // already holds its return value when the task is created. An exception raised
                    // inside is rethrown here after logging.
                    control.Invoke(new Action(() =>
                    {
                        result = ReflectionUtil.Exec(Form, methodName, args);
                    }));
                }
                catch (Exception e)
                {
                    logger.Error(e, "ExecMethodOnUIThread::" + methodName);
                    throw e;
                }
                return Task.FromResult<object>(result);
            }
            return Task.FromResult<object>(null);
        }

        public Task<object> GetValue(string propertyValue)
        {
            // Reads the named Form property through reflection on the calling thread.
            if (Form == null) return Task.FromResult<object>(null);
            return Task.FromResult<object>(ReflectionUtil.GetPropertyValue(Form, propertyValue));
        }

        public async Task<bool> RunJS(string code)
        {
            if (WV == null)
            {
                return false;
            }
            // Logs the full script text at debug level before running it.
            logger.Debug("RunJS:" + code);
            if (WV is Control control)
            {
                Task<bool> runJsResult = null;
                // As in CapturePreview, the script is started on the UI thread and its task is
                // captured so it can be awaited here. The result is false if no task was produced.
                var resultAsync = control.BeginInvoke(new Func<Task<bool>>(() =>
                {
                    return runJsResult = WV.RunJs(code);
                }));
                var task = resultAsync.AsyncWaitHandle.ToTask();
                await task;
                bool result;
                if (runJsResult != null)
                {
                    await runJsResult;
                    result = runJsResult.Result;
                }
                else
                    result = false;
                return result;
            }
            return false;
        }

        public void RunJsWhenPageLoaded(string code)
        {
            logger.Debug("RunJsWhenPageLoaded:" + code);
            // Hands the script to WVSafeInvoke on the control without waiting for it. Does nothing
            // when WV is unset or is not a Control.
            if (WV is Control control)
            {
                control.WVSafeInvoke(() =>
                {
                    WV?.RunJsWhenPageLoaded(code);
                });
            }
        }

        /// <summary>
        /// 设置Form上的值
        /// </summary>
        /// <param name="propertyValue"></param>
        public void SetValue(string propertyValue, object value)
        {
            if (Form == null)
            {
                return;
            }
            var form = Form;
            if (form != null)
            {
                // The property is set through WVSafeInvoke on the form, and nothing reports
                // whether the assignment succeeded.
                form.WVSafeInvoke(() =>
                {
                    ReflectionUtil.SetPropertyValue(Form, propertyValue, value);
                });
            }
        }
    }
}
