/*
 * Checks whether a WebView2 runtime is installed and keeps the app data and runtime folders both
 * per instance and in static properties shared by all instances. Init writes both copies and sets
 * a static flag, and ClearCache deletes the user data folder only after Init has run on some
 * instance.
 */
using Microsoft.Web.WebView2.Core;
using NortaRix.WebView.Interface;
using System;
using System.IO;

namespace NortaRix.WebView.WV2
{
    public class NortaRixWebView2Helper : IWebViewHelper
    {
        public string AppDataFolder { get; set; }
        public string RuntimePath { get; set; }
        public string UserDataPath
        {
            get
            {
                // Before Init on this instance, the folder of the last Init on any instance is
                // used.
                return Path.Combine(AppDataFolder ?? GlobalAppDataFolder, "WebView2", "UserData");
            }
        }
        public bool Support
        {
            get
            {
                return IsInstallWebview2();
            }
        }
        /// <summary>
        /// Static, so Init on any instance enables ClearCache on every instance.
        /// </summary>
        public static bool initialization { get; private set; }
        public static bool IsInstallWebview2()
        {
            string version = "";
            try
            {
                // This overload ignores RuntimePath and throws when no runtime is found, which the
                // empty catch turns into false.
                version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception)
            {
            }
            if (version == "" || version == null)
            {
                return false;
            }
            return true;
        }
        public void ClearCache()
        {
            if (initialization == false) return;
            if (!Support) return;
            // UserDataPath always ends in WebView2\UserData; that folder is deleted recursively
            // and any failure, such as a missing folder or locked files, is swallowed.
            if (string.IsNullOrEmpty(UserDataPath) == false)
            {
                try
                {
                    Directory.Delete(UserDataPath, true);
                }
                catch
                {

                }
            }
            else
            {
                try
                {
                    Directory.Delete(GlobalAppDataFolder, true);
                }
                catch
                {

                }
            }
        }

        public void Init(string appDataFolder, string runtimePath)
        {
            AppDataFolder = appDataFolder;
            RuntimePath = runtimePath;
            GlobalAppDataFolder = AppDataFolder;
            GlobalRuntimePath = RuntimePath;
            initialization = true;
        }
        public static string GlobalAppDataFolder { get; set; } = "";
        public static string GlobalRuntimePath { get; set; } = "";
    }
}
