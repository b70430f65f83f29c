namespace System.Windows.Forms
{
    /// <summary>
    /// A tab control whose tabs are painted by the ItemDrawEvent handlers; with none, a tab shows
    /// its text.
    /// </summary>
    public class UITabControl : TabControl
    {
        public event EventHandler<IndexPaintEventArgs> ItemDrawEvent;

        public UITabControl()
        {
            DrawMode = TabDrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (ItemDrawEvent != null)
            {
                ItemDrawEvent(this, new IndexPaintEventArgs(e.Graphics, e.Bounds, e.Index));
                return;
            }
            if (e.Index >= 0 && e.Index < TabPages.Count)
                TextRenderer.DrawText(e.Graphics, TabPages[e.Index].Text, Font, e.Bounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
