/*
 * Lets a browser form be moved by dragging. It binds four page-callable functions to methods of
 * the object registered as PROXY_NAME, and attaches this form's own mouse handlers. A press
 * records a point, and while the proxy's Drag flag is set (by DropStart) each move shifts the
 * window. A release clears both the press state and Drag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NortaRix.WebView.WV2
{
    public partial class AllowDragBrowserForm : BrowserForm
    {
        /// <summary>
        /// Name of the registered object that all four bound functions forward to.
        /// </summary>
        private const string PROXY_NAME = "browserHelper";

        public BrowserDragProxy? Proxy
        {
            get;
            private set;
        }
        public AllowDragBrowserForm(string url) : this(url, false)
        {
        }

        private void AllowDragBrowserForm_LoadUrlEnd(object? sender, string e)
        {

        }

        private void AllowDragBrowserForm_OnInitialization(object? sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each function name is a fixed prefix plus the same suffix, mapped to a method of the
        /// PROXY_NAME object with no return value. The mouse handlers are attached only here, so
        /// dragging does nothing until this runs.
        /// </summary>
        private void InitFunc()
        {
            var rnd = "6BC4BB06C0C0481BA2BA7165E24508BD";
            BindFunction("drag" + rnd, PROXY_NAME, false, "dropStart");
            BindFunction("max" + rnd, PROXY_NAME, false, "maxFunc");
            BindFunction("min" + rnd, PROXY_NAME, false, "minFunc");
            BindFunction("close" + rnd, PROXY_NAME, false, "closeFunc");

            this.MouseDown += AllowDragBrowserForm_MouseDown;
            this.MouseMove += AllowDragBrowserForm_MouseMove;
            this.MouseUp += AllowDragBrowserForm_MouseUp;

        }

        /// <summary>
        /// Clearing Proxy.Drag means the page must call DropStart again before the next press can
        /// move the window.
        /// </summary>
        private void AllowDragBrowserForm_MouseUp(object? sender, MouseEventArgs e)
        {
            down = false;
            if (this.Proxy != null) Proxy.Drag = false;
        }

        /// <summary>
        /// True from a left press on this form until the next release.
        /// </summary>
        private bool down = false;
        /// <summary>
        /// Set only on press and not updated while moving, so every move offsets the form by the
        /// distance from the press point.
        /// </summary>
        private Point _lastMousePos;

        /// <summary>
        /// Moves only while the left button is down, a press was recorded and Proxy.Drag is true; a
        /// null Proxy counts as not dragging.
        /// </summary>
        private void AllowDragBrowserForm_MouseMove(object? sender, MouseEventArgs e)
        {
            if (down)
            {
                if (Proxy?.Drag ?? false)
                {
                    //开始拖动
                    BrowserForm? form = sender as BrowserForm;
                    if (e.Button == MouseButtons.Left)
                    {
                        // Both points go through the same conversion, so the shift equals the raw
                        // difference. Example: a press at (100,50) and a move to (110,45) shift
                        // the form 10 right and 5 up.
                        Point pt = form.PointToClient(new Point(e.X, e.Y));
                        form.Left += pt.X - _lastMousePos.X;
                        form.Top += pt.Y - _lastMousePos.Y;
                    }
                }
            }
        }

        private void AllowDragBrowserForm_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                BrowserForm? form = sender as BrowserForm;
                _lastMousePos = form.PointToClient(new Point(e.X, e.Y));

                down = true;
            }
        }

        private void Proxy_DragChanged(object? sender, EventArgs e)
        {
        }
    }
}
