/*
 * Exposes window actions to page script as a COM-visible object. DropStart sets Drag and raises
 * DragChanged, and the other methods maximize or restore, minimize, or close the form passed to
 * the constructor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NortaRix.WebView.WV2
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class BrowserDragProxy
    {
        /// <summary>
        /// Set by DropStart and cleared by the drag form's mouse-up handler.
        /// </summary>
        public bool Drag
        {
            get;
            set;
        }

        private Form form;

        public event EventHandler? DragChanged;

        public BrowserDragProxy(Form f)
        {
            form = f;
        }

        public void DropStart()
        {
            Drag = true;
            DragChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// 最大化
        /// </summary>
        public void MaxFunc()
        {
            // Toggles between maximized and normal, so a call from the minimized state maximizes
            // the form.
            if (form.WindowState == FormWindowState.Maximized)
            {
                form.WindowState = FormWindowState.Normal;
            }
            else
            {
                form.WindowState = FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// 最小化
        /// </summary>
        public void MinFunc()
        {
            form.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void CloseFunc()
        {
            // Any exception from Close is swallowed, so the page sees no failure.
            try
            {
                form.Close();
            }
            catch
            {

            }
        }
    }
}
