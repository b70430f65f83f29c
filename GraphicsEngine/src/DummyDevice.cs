using System;

namespace GraphicsEngine
{
    /// <summary>
    /// Graphics device that needs no hardware: surfaces, bitmaps and text layouts are placeholder
    /// objects, and most other resource factories return null, so callers must tolerate null
    /// resources.
    /// </summary>
    public class DummyDevice : GraphicsDevice
    {
        private DummyContext m_Context;
        private DummyUserInterface m_UI;

        /// <summary>
        /// The frame rate goes straight to the base device. The context takes this device as its
        /// owner, so it is built in the constructor, where this is available, rather than in a
        /// field initializer.
        /// </summary>
        public DummyDevice(GraphicsRational fps) : base(fps)
        {
            m_Context = new DummyContext(this);
            m_UI= new DummyUserInterface();
        }

        public override GraphicsSurface CreateSurface(GraphicsSurfaceProperties props)
        {
            return new DummySurface(props);
        }

        public override GraphicsVertexBufferResource CreateVertexBuffer(GraphicsVertexDescription v)
        {
            return null;
        }

        public override GraphicsTransformResource CreateTransform(GraphicsTransformProperties props)
        {
            return null;
        }

        public override GraphicsContext GetContext()
        {
            return m_Context;
        }

        public override GraphicsBitmapResource CreateBitmap(string filename)
        {
            // The file name is kept on the resource but the file is never read, so the size is
            // always 100 by 100 whatever the image holds.
            return new GraphicsBitmapResource(new GraphicsSize(100, 100), filename);
        }

        public override GraphicsBitmapResource CreateBitmap(string filename, System.IO.Stream s)
        {
            // The stream is ignored; only the name is recorded.
            return new GraphicsBitmapResource(new GraphicsSize(100,100), filename);
        }

        public override GraphicsBitmapResource CreateBitmap(GraphicsSurface s)
        {
            // The surface, pixel-object and pointer overloads all yield an unnamed 100 by 100
            // resource; any pixel sizes and strides passed in are not used.
            return new GraphicsBitmapResource(new GraphicsSize(100,100),null);
        }

        public override GraphicsBitmapResource CreateBitmap(object bitmap, int stride)
        {
            return new GraphicsBitmapResource(new GraphicsSize(100, 100), null);
        }

        public override GraphicsBitmapResource CreateBitmap(IntPtr intPtr, int pixelWidth, int pixelHeight, int stride)
        {
            return new GraphicsBitmapResource(new GraphicsSize(100, 100), null);
        }

        public override GraphicsBitmapResource CreateBitmap(GraphicsBitmapGeneratorProperties props)
        {
            // Only this overload honours a requested size: a generator size of 640 by 480 gives a
            // 640 by 480 resource.
            return new GraphicsBitmapResource(new GraphicsSize(props.Size.Width,props.Size.Height), null);
        }

        public override GraphicsText CreateText(GraphicsTextProperties props)
        {
            return new DummyText(props);
        }

        public override GraphicsBrushResource CreateBrush(GraphicsBrushProperties props)
        {
            return null;
        }

        public override GraphicsSwapChain CreateSwapChain(GraphicsWindow w)
        {
            return null;
        }

        public override GraphicsStrokeStyleResource CreateStrokeStyle(GraphicsStrokeStyleProperties props)
        {
            return null;
        }

        public override GraphicsEffectResource CreateEffect(GraphicsEffectProperties props)
        {
            return null;
        }

        public override GraphicsEffectSurface CreateEffectsSurface(GraphicsSurface s)
        {
            return null;
        }

        public override GraphicsFont[] GetFonts()
        {
            return new GraphicsFont[0];
        }

        public override GraphicsVertexDescription CreateTextVertex(GraphicsTextPropertiesBase props, string text)
        {
            return null;
        }

        public override GraphicsUserInterface GetUserInterface()
        {
            return m_UI;
        }

        public override GraphicsShapeResource CreateShape(GraphicsShapeProperties props)
        {
            return null;
        }

        public override string[] GetFontFamilyNames()
        {
            return new string[] { };
        }
    }
}
