// Stand-in for Microsoft.Web.WebView2.Core (WebView2 runtime: a browser these machines lack). No renderer: a page is
// fetched, not drawn; injected and executed scripts run in Jint against a small window/document/chrome.webview.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
            string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false,
            System.Collections.Generic.List<CoreWebView2CustomSchemeRegistration> customSchemeRegistrations = null)
        {
            // Only the extra browser arguments are kept. The language, target version, single
            // sign-on flag and custom schemes are dropped, whereas WebView2's options keep each of
            // them as a property.
            AdditionalBrowserArguments = additionalBrowserArguments;
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2CustomSchemeRegistration
    {
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment(string userDataFolder)
        {
            UserDataFolder = userDataFolder;
        }

        public string UserDataFolder { get; }

        /// <summary>The stand-in's own version: it is the browser here.</summary>
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return typeof(CoreWebView2Environment).Assembly.GetName().Version + " (stand-in)";
        }

        /// <summary>
        /// Creates the user data folder (by default "&lt;program&gt;.WebView2" beside the program), as the browser
        /// does; completes asynchronously.
        /// </summary>
        public static async Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            // browserExecutableFolder and options are not used, so AdditionalBrowserArguments
            // reaches nothing; WebView2 would start the runtime found in that folder with those
            // arguments.
            if (string.IsNullOrEmpty(userDataFolder))
            {
                var exe = System.Reflection.Assembly.GetEntryAssembly()?.Location ?? AppDomain.CurrentDomain.BaseDirectory;
                userDataFolder = exe + ".WebView2";
            }
            await Task.Run(() => Directory.CreateDirectory(userDataFolder));
            return new CoreWebView2Environment(Path.GetFullPath(userDataFolder));
        }

        public async Task<CoreWebView2Controller> CreateCoreWebView2ControllerAsync(IntPtr ParentWindow)
        {
            await Task.Yield();
            return new CoreWebView2Controller(new CoreWebView2(this, ParentWindow));
        }
    }

    public class CoreWebView2Controller
    {
        internal CoreWebView2Controller(CoreWebView2 core)
        {
            CoreWebView2 = core;
        }

        public CoreWebView2 CoreWebView2 { get; }

        public void Close()
        {
            CoreWebView2.Close();
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile
    {
        /// <summary>The stand-in keeps no cache, cookies or history: there is nothing to clear.</summary>
        public Task ClearBrowsingDataAsync()
        {
            return Task.FromResult(0);
        }
    }

    public enum CoreWebView2CapturePreviewImageFormat
    {
        Png = 0,
        Jpeg = 1
    }

    public enum CoreWebView2WebErrorStatus
    {
        Unknown = 0,
        CertificateCommonNameIsIncorrect = 1,
        CertificateExpired = 2,
        ClientCertificateContainsErrors = 3,
        CertificateRevoked = 4,
        CertificateIsInvalid = 5,
        ServerUnreachable = 6,
        Timeout = 7,
        ErrorHttpInvalidServerResponse = 8,
        ConnectionAborted = 9,
        ConnectionReset = 10,
        Disconnected = 11,
        CannotConnect = 12,
        HostNameNotResolved = 13,
        OperationCanceled = 14,
        RedirectFailed = 15,
        UnexpectedError = 16,
        ValidAuthenticationCredentialsRequired = 17,
        ValidProxyAuthenticationRequired = 18
    }

    public enum CoreWebView2WebResourceContext
    {
        All = 0,
        Document = 1,
        Stylesheet = 2,
        Image = 3,
        Media = 4,
        Font = 5,
        Script = 6,
        XmlHttpRequest = 7,
        Fetch = 8,
        TextTrack = 9,
        EventSource = 10,
        Websocket = 11,
        Manifest = 12,
        SignedExchange = 13,
        Ping = 14,
        CspViolationReport = 15,
        Other = 16
    }
}
