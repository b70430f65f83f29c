using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NortaRix
{
    /// <summary>
    /// A borderless form that paints its own caption bar and border, is dragged by its caption and
    /// may show a close button. With DisableShutdown a user's close (Alt+F4, the close button) is
    /// refused; closing from code goes through.
    /// </summary>
    public class CustomCaptionForm : Form
    {
        private const int CaptionHeight = 30;
        private Point dragStart;
        private bool dragging;

        public CustomCaptionForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        [DefaultValue(false)]
        public bool DisableShutdown { get; set; }

        public Color BorderColor { get; set; } = Color.Gray;

        public Color CaptionColor { get; set; } = Color.Black;

        [DefaultValue(true)]
        public bool ShowCloseButton { get; set; } = true;

        private Rectangle CloseButtonBounds => new Rectangle(Width - CaptionHeight, 0, CaptionHeight, CaptionHeight);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var caption = new SolidBrush(CaptionColor))
            {
                e.Graphics.FillRectangle(caption, 0, 0, Width, CaptionHeight);
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(8, 0, Width - CaptionHeight - 8, CaptionHeight), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            if (ShowCloseButton)
            {
                var b = CloseButtonBounds;
                using (var pen = new Pen(ForeColor, 1.5f))
                {
                    e.Graphics.DrawLine(pen, b.Left + 10, b.Top + 10, b.Right - 10, b.Bottom - 10);
                    e.Graphics.DrawLine(pen, b.Right - 10, b.Top + 10, b.Left + 10, b.Bottom - 10);
                }
            }
            using (var border = new Pen(BorderColor))
            {
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && e.Y < CaptionHeight && !(ShowCloseButton && CloseButtonBounds.Contains(e.Location)))
            {
                dragging = true;
                dragStart = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                Location = new Point(Location.X + e.X - dragStart.X, Location.Y + e.Y - dragStart.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
            if (e.Button == MouseButtons.Left && ShowCloseButton && CloseButtonBounds.Contains(e.Location))
            {
                Close();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DisableShutdown && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }
    }
}
