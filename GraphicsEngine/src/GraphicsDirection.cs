namespace GraphicsEngine
{
    /// <summary>
    /// Side or corner a transition moves from or to.
    /// </summary>
    public enum GraphicsDirection
    {
        Left,
        Right,
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }
}
