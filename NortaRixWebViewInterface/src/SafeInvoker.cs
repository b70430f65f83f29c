/*
 * Extension helpers that run an action on a WinForms control's thread, and drop it when the
 * control is gone or has no handle.
 */
using System.Windows.Forms;

namespace NortaRix.WebView.Interface
{
    public static class SafeInvoker
    {
        public static void WVSafeInvoke(this Control ctrl, Action a)
        {
            if (ctrl == null)
            {
                return;
            }
            // On the owning thread the action runs inline, with no liveness check, and its
            // exceptions reach the caller.
            if (ctrl.InvokeRequired)
            {
                if (!ctrl.IsWVAlive())
                {
                    return;
                }
                // Invoke blocks until the action ends; any exception from the action, or from the
                // handle being torn down meanwhile, is swallowed.
                try
                {
                    ctrl.Invoke(a);
                }
                catch { }
            }
            else
            {
                a.Invoke();
            }
        }

        public static bool IsWVAlive(this Control ctrl)
        {
            if (ctrl == null)
            {
                return false;
            }

            if (ctrl.Disposing)
            {
                return false;
            }

            if (ctrl.IsDisposed)
            {
                return false;
            }

            // Without a window handle Invoke has nothing to marshal to, so the control counts as
            // not alive.
            if (!ctrl.IsHandleCreated)
            {
                return false;
            }

            return true;
        }
    }
}
