using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// A thin line between controls: the control's area filled with its BackColor.
    /// </summary>
    public class UISeparator : Control
    {
        public UISeparator()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            TabStop = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
        }
    }
}
