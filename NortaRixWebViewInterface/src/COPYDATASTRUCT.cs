/*
 * Sequential layout so this marshals as the Win32 copy-data block: tag, byte length, data pointer.
 */
using System.Runtime.InteropServices;

namespace NortaRix.WebView.Interface
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public nint Reserved;
        public int Length;
        public nint pData;
    }
}
