/*
 * Maps each XAMLTitleState member to a system-registered window message id and stores the pairs in
 * the title's Orders table. Register must run before TryParse or Send, because both only consult
 * that table.
 */
using System;
using System.Runtime.InteropServices;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// 自定义消息注册助手类型
    /// </summary>
    public class XAMLWinMsgRegisterHelper
    {

        #region 导入的windows相关自定义消息注册函数SendMessage
        // 输入的参数类型UnmanagedType.LPStr用于系统注册消息明错误
        [DllImport("User32.dll", EntryPoint = "RegisterWindowMessageA")]
        extern static int RegisterWindowMessageA([MarshalAs(UnmanagedType.LPStr)]string lpString);
        /// <summary>
        /// 发送消息
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageA", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        extern static int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);
        #endregion

        public static void Register(WPFTitle title)
        {
            if (title == null)
            {
                return;
            }

            var enumValues = Enum.GetValues(typeof(XAMLTitleState));
            // The position doubles as the enum value, which holds while members keep implicit
            // values counting up from zero; for example, the fourth value gives idx 3, which is
            // Resume.
            int idx = 0;
            foreach (var item in enumValues)
            {
                if (item is Enum)
                {
                    // Registering the member name gives the same id in every process that
                    // registers that string.
                    var value = RegisterWindowMessageA(item.ToString());
                    title.Orders.Add((XAMLTitleState)idx, (int)value);
                }

                idx++;
            }
        }

        /// <summary>
        /// Scans Orders for the first state whose id equals msg; returns false with None on a null
        /// title or an unknown id.
        /// </summary>
        public static bool TryParse(WPFTitle title, int msg, out XAMLTitleState state)
        {
            state = XAMLTitleState.None;
            if (title == null)
            {
                return false;
            }
            foreach (var item in title.Orders)
            {
                if (item.Value == msg)
                {
                    state = item.Key;
                    return true;
                }
            }
            return false;
        }

        public static void Send(WPFTitle title, XAMLTitleState state, IntPtr? wParam = null, IntPtr? lParam = null)
        {
            // Does nothing without a window source or a registered state.
            if (title!=null&&title.HwndSource!=null&&title.Orders.ContainsKey(state))
            {
                var hwnd = title.HwndSource.Handle;
                // SendMessage blocks until the window procedure handles the message; unset
                // parameters are sent as zero.
                SendMessage(hwnd, title.Orders[state], wParam==null? IntPtr.Zero :wParam.Value, lParam == null ? IntPtr.Zero : lParam.Value);
            }
            

        }
    }
}
