using System;
using System.Windows.Forms;

namespace VZUtils
{
    /// <summary>
    /// Runs work on a control's UI thread.
    /// </summary>
    public static class ControlExt
    {
        /// <summary>
        /// Runs action on the control's thread and waits for it.
        /// </summary>
        public static void UpdateUI(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Queues action on the control's thread without waiting; runs it at once when the control
        /// has no window to queue on yet.
        /// </summary>
        public static void UpdateUIAsync(this Control control, Action action)
        {
            if (control.IsHandleCreated)
                control.BeginInvoke(action);
            else
                action();
        }

        public static void UpdateUIAsync<T>(this Control control, Action<T> action, T value)
        {
            control.UpdateUIAsync(() => action(value));
        }
    }
}
