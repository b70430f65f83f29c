using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms
{
    /// <summary>
    /// A button with rounded corners (Corner, the radius in pixels; 0 keeps it square), its own
    /// text colour while the mouse is over it (HoverForeColor) and a tooltip.
    /// </summary>
    public class UIButton : Button
    {
        private int corner;
        private string toolTip;
        private ToolTip toolTipControl;
        private Color normalForeColor;

        [DefaultValue(0)]
        public int Corner
        {
            get { return corner; }
            set
            {
                corner = Math.Max(0, value);
                UpdateRegion();
            }
        }

        public Color? HoverForeColor { get; set; }

        [Browsable(false)]
        public bool IsMouseHover { get; set; }

        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                toolTip = value;
                if (toolTipControl == null && !string.IsNullOrEmpty(value))
                    toolTipControl = new ToolTip();
                toolTipControl?.SetToolTip(this, value);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            IsMouseHover = true;
            if (HoverForeColor.HasValue)
            {
                normalForeColor = ForeColor;
                ForeColor = HoverForeColor.Value;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (IsMouseHover && HoverForeColor.HasValue)
                ForeColor = normalForeColor;
            IsMouseHover = false;
            base.OnMouseLeave(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            UpdateRegion();
        }

        private void UpdateRegion()
        {
            if (corner == 0 || Width <= 0 || Height <= 0)
            {
                Region = null;
                return;
            }
            int d = Math.Min(corner * 2, Math.Min(Width, Height));
            using (var path = new GraphicsPath())
            {
                path.AddArc(0, 0, d, d, 180, 90);
                path.AddArc(Width - d, 0, d, d, 270, 90);
                path.AddArc(Width - d, Height - d, d, d, 0, 90);
                path.AddArc(0, Height - d, d, d, 90, 90);
                path.CloseFigure();
                Region = new Region(path);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                toolTipControl?.Dispose();
            base.Dispose(disposing);
        }
    }
}
