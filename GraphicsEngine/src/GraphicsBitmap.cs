namespace GraphicsEngine
{
    /// <summary>
    /// Editable description of a bitmap; GetResource gives the device bitmap to draw.
    /// </summary>
    public abstract class GraphicsBitmap : GraphicsResourceProperties
    {
        public GraphicsBitmap(GraphicsCompositionBase c) : base(c)
        {
        }
    }
}
