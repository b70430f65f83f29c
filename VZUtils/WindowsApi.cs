using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace VZUtils
{
    /// <summary>
    /// Win32 calls.
    /// </summary>
    public static class WindowsApi
    {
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
