namespace GraphicsEngine
{
    /// <summary>
    /// Specifies the types of brushes available.
    /// </summary>
    public enum GraphicsBrushType
    {
        /// <summary>
        /// Transparent.
        /// </summary>
        Transparent = 0,

        /// <summary>
        /// Color.
        /// </summary>
        Color,

        /// <summary>
        /// LinearGradient.
        /// </summary>
        LinearGradient = 5,

        /// <summary>
        /// RadialGradient.
        /// </summary>
        RadialGradient = 6,

        /// <summary>
        /// Bitmap.
        /// </summary>
        Bitmap = 20,
    }
}
