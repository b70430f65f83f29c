// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2: the control that creates the stand-in core for its window
// and passes its events on.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Task initTask;
        private CoreWebView2Controller controller;
        private Uri source;

        public CoreWebView2 CoreWebView2 => controller?.CoreWebView2;

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>Setting it navigates, after initialization when the core is not there yet.</summary>
        public Uri Source
        {
            get => CoreWebView2 != null ? new Uri(CoreWebView2.Source) : source;
            set
            {
                source = value;
                if (CoreWebView2 != null)
                {
                    CoreWebView2.Navigate(value.AbsoluteUri);
                }
                else
                {
                    _ = EnsureCoreWebView2Async();
                }
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // A second call returns the first task and ignores its environment, even a different
            // one, where WebView2 throws an ArgumentException.
            return initTask ?? (initTask = InitializeAsync(environment));
        }

        private async Task InitializeAsync(CoreWebView2Environment environment)
        {
            try
            {
                environment = environment ?? await CoreWebView2Environment.CreateAsync();
                controller = await environment.CreateCoreWebView2ControllerAsync(Handle);
            }
            catch (Exception ex)
            {
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(ex));
                throw;
            }
            CoreWebView2.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
            CoreWebView2.NavigationCompleted += (s, e) => NavigationCompleted?.Invoke(this, e);
            CoreWebView2.WebMessageReceived += (s, e) => WebMessageReceived?.Invoke(this, e);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
            if (source != null)
            {
                CoreWebView2.Navigate(source.AbsoluteUri);
            }
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 == null)
            {
                throw new InvalidOperationException("The CoreWebView2 is not initialized yet.");
            }
            return CoreWebView2.ExecuteScriptAsync(script);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                controller?.Close();
            }
            base.Dispose(disposing);
        }
    }
}
