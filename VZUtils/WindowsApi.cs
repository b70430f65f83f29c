using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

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

        const uint WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sends content to the window hwnd as WM_COPYDATA (Encoding.Default bytes, no terminator),
        /// waiting for it to be handled. True when the window handled it; false, with a trace line,
        /// when it did not or no window system takes the message.
        /// </summary>
        public static bool SendCopyDataStruct(IntPtr hwnd, string content)
        {
            var bytes = Encoding.Default.GetBytes(content ?? "");
            var data = new COPYDATASTRUCT { cbData = bytes.Length, lpData = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1)) };
            var structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            try
            {
                Marshal.Copy(bytes, 0, data.lpData, bytes.Length);
                Marshal.StructureToPtr(data, structPtr, false);
                if (SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, structPtr) != IntPtr.Zero)
                {
                    return true;
                }
                Trace.WriteLine($"WM_COPYDATA to {hwnd} not handled: {content}");
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Trace.WriteLine($"WM_COPYDATA to {hwnd} not sent ({ex.GetType().Name}): {content}");
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
                Marshal.FreeHGlobal(data.lpData);
            }
            return false;
        }
    }
}
