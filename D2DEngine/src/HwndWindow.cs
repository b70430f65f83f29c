using GraphicsEngine;
using System;
using System.Runtime.InteropServices;

namespace D2DEngine
{
    /// <summary>
    /// 窗口句柄窗口.
    /// </summary>
    public class HwndWindow : GraphicsWindow
    {
        /// <summary>
        /// 获取窗口尺寸.
        /// </summary>
        /// <param name="hwnd">窗口句柄.</param>
        /// <param name="r">矩形.</param>
        /// <returns>成功则返回真.</returns>
        [DllImport("User32.dll")]
        private static extern bool GetClientRect(IntPtr hwnd, ref RECT r);
        /// <summary>
        /// RECT.
        /// </summary>
        private struct RECT
        {
            /// <summary>
            /// Left.
            /// </summary>
            public int Left;
            /// <summary>
            /// Top.
            /// </summary>
            public int Top;
            /// <summary>
            /// Right.
            /// </summary>
            public int Right;
            /// <summary>
            /// Bottom.
            /// </summary>
            public int Bottom;
        }

        /// <summary>
        /// 窗口句柄.
        /// </summary>
        private IntPtr m_Handle;
        /// <summary>
        /// 窗口句柄.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return m_Handle;
            }
        }
        /// <summary>
        /// 初始化窗口句柄窗口.
        /// </summary>
        /// <param name="hwnd">句柄.</param>
        public HwndWindow(IntPtr hwnd)
        {
            m_Handle = hwnd;
            UpdateClientSize();
        }
        /// <summary>
        /// GetClientRect; without user32 (Mono on Linux) the size comes from the Windows Forms
        /// control the handle belongs to, and an unknown handle fails.
        /// </summary>
        private bool ReadClientRect(ref RECT r)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return GetClientRect(m_Handle, ref r);
            System.Windows.Forms.Control c = System.Windows.Forms.Control.FromHandle(m_Handle);
            if (c is null) return false;
            r.Right = c.ClientSize.Width;
            r.Bottom = c.ClientSize.Height;
            return true;
        }
        /// <summary>
        /// 更新尺寸.
        /// </summary>
        public void UpdateClientSize()
        {
            RECT r = new RECT();
            // When GetClientRect fails the previous size is kept and no change is raised.
            if(ReadClientRect(ref r) is true)
            {
                // The checked subtraction throws on overflow instead of wrapping.
                GraphicsSize s = new GraphicsSize(checked(r.Right - r.Left), checked(r.Bottom - r.Top));
                // The change event fires only for a real size change, so repeated calls do not
                // rebuild buffers.
                if(s!=m_Size)
                {
                    m_Size = s;
                    OnClientSizeChanged();
                }
            }
        }
    }
}
