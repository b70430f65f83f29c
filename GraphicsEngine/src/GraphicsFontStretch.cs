namespace GraphicsEngine
{
    /// <summary>
    /// Font width, numbered as in DirectWrite (Normal is 5).
    /// </summary>
    public enum GraphicsFontStretch
    {
        Undefined = 0,
        UltraCondensed = 1,
        ExtraCondensed = 2,
        Condensed = 3,
        SemiCondensed = 4,
        Normal = 5,
        SemiExpanded = 6,
        Expanded = 7,
        ExtraExpanded = 8,
        UltraExpanded = 9
    }
}
