namespace GraphicsEngine
{
    /// <summary>
    /// What Device.CreateBitmap generates: a bitmap of Size holding Value drawn as Type (a QR code).
    /// </summary>
    public class GraphicsBitmapGeneratorProperties
    {
        public GraphicsSize Size;
        public GraphicsBitmapGeneratorType Type;
        public string Value;
    }
}
