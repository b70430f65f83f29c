using System;
using System.Windows.Forms;
using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// Base of the devices that render for desktop windows (GDI and Direct3D 11): the editor's
    /// cursor, clipboard and notices go to Windows Forms.
    /// </summary>
    public abstract class Win32Device : GraphicsDevice
    {
        private Win32UserInterface m_UI;

        public Win32Device(GraphicsRational fps) : base(fps)
        {
            m_UI = new Win32UserInterface();
        }

        public override GraphicsUserInterface GetUserInterface()
        {
            return m_UI;
        }

        /// <summary>
        /// Cursor, clipboard and message boxes of the desktop. The clipboard is only reachable from an
        /// STA thread; elsewhere it reads as empty and writes are dropped.
        /// </summary>
        private class Win32UserInterface : GraphicsUserInterface
        {
            public override void SetCursor(GraphicsCursor c)
            {
                switch (c)
                {
                    case GraphicsCursor.SizeNWSE: Cursor.Current = Cursors.SizeNWSE; break;
                    case GraphicsCursor.SizeNS: Cursor.Current = Cursors.SizeNS; break;
                    case GraphicsCursor.SizeNESW: Cursor.Current = Cursors.SizeNESW; break;
                    case GraphicsCursor.SizeWE: Cursor.Current = Cursors.SizeWE; break;
                    default: Cursor.Current = Cursors.Default; break;
                }
            }

            public override void SetClipboard(string value)
            {
                if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
                    return;
                if (string.IsNullOrEmpty(value))
                    Clipboard.Clear();
                else
                    Clipboard.SetText(value);
            }

            public override string GetClipboard()
            {
                if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
                    return "";
                return Clipboard.ContainsText() ? Clipboard.GetText() : "";
            }

            public override bool OnShowConfirmation(string message)
            {
                return MessageBox.Show(message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            }

            public override void OnShowError(string message)
            {
                MessageBox.Show(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
