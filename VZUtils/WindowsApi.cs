using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VZUtils
{
    /// <summary>
    /// Win32 calls (user32, kernel32); outside Windows they do nothing and report failure.
    /// </summary>
    public static class WindowsApi
    {
        private const int SW_SHOW = 5;
        private static readonly Dictionary<string, IntPtr> loaded = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowNative(string className, string windowName);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindowNative(IntPtr hWnd, int cmdShow);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryNative(string file);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibraryNative(IntPtr module);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Shows the Windows taskbar (Shell_TrayWnd) again.
        /// </summary>
        public static void ShowTask()
        {
            if (!IsWindows)
            {
                return;
            }
            var tray = FindWindowNative("Shell_TrayWnd", null);
            if (tray != IntPtr.Zero)
            {
                ShowWindowNative(tray, SW_SHOW);
            }
        }

        /// <summary>
        /// Loads the DLL to test it; false with the Win32 error code when it cannot be loaded.
        /// </summary>
        public static bool LoadLibrary(string file, ref uint errorCode)
        {
            if (!IsWindows)
            {
                errorCode = 120; // ERROR_CALL_NOT_IMPLEMENTED
                return false;
            }
            var module = LoadLibraryNative(file);
            if (module == IntPtr.Zero)
            {
                errorCode = (uint)Marshal.GetLastWin32Error();
                return false;
            }
            lock (loaded)
            {
                loaded[file] = module;
            }
            return true;
        }

        /// <summary>
        /// Frees a DLL that LoadLibrary loaded.
        /// </summary>
        public static void FreeLibrary(string file)
        {
            IntPtr module;
            lock (loaded)
            {
                if (!loaded.TryGetValue(file, out module))
                {
                    return;
                }
                loaded.Remove(file);
            }
            FreeLibraryNative(module);
        }
    }
}
