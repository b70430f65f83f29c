/*
 * Abstract base for a rendering device. Subclasses implement the factory methods for surfaces,
 * vertex buffers, transforms, bitmaps, text, brushes, stroke styles, effects, shapes and swap
 * chains, along with font listing and contexts. The base keeps the frame rate given at
 * construction and a quality setting that starts at High, which only subclasses can change. It
 * also holds a bitmap cache bound to this device and registered through AddDisp.
 */
using System;
using System.IO;

namespace GraphicsEngine
{
    public abstract class GraphicsDevice : GraphicsBase
    {
        /// <summary>
        /// CENTER lies midway between NEAR and FAR.
        /// </summary>
        public const float NEAR = 0f;
        public const float FAR = 2f;
        public const float CENTER = 1f;
        private GraphicsBitmapCache m_BitmapCache;
        private GraphicsRational m_FPS;
        protected GraphicsQuality m_Quality;

        public abstract GraphicsSurface CreateSurface(GraphicsSurfaceProperties props);

        public abstract GraphicsVertexBufferResource CreateVertexBuffer(GraphicsVertexDescription v);

        public abstract GraphicsTransformResource CreateTransform(GraphicsTransformProperties props);

        public abstract GraphicsContext GetContext();

        public abstract GraphicsBitmapResource CreateBitmap(string filename);

        public abstract GraphicsBitmapResource CreateBitmap(string filename, Stream s);

        public abstract GraphicsBitmapResource CreateBitmap(object bitmap, int stride);

        /// <summary>
        /// Wraps pixel memory at intPtr of the given size. The stride is the distance between rows,
        /// which can exceed the width times the pixel size when rows are padded.
        /// </summary>
        public abstract GraphicsBitmapResource CreateBitmap(IntPtr intPtr, int pixelWidth, int pixelHeight, int stride);

        public abstract GraphicsText CreateText(GraphicsTextProperties props);

        public abstract GraphicsBrushResource CreateBrush(GraphicsBrushProperties props);

        public abstract GraphicsSwapChain CreateSwapChain(GraphicsWindow w);

        public abstract GraphicsStrokeStyleResource CreateStrokeStyle(GraphicsStrokeStyleProperties props);

        public abstract GraphicsEffectResource CreateEffect(GraphicsEffectProperties props);

        public abstract GraphicsBitmapResource CreateBitmap(GraphicsSurface s);

        public abstract GraphicsEffectSurface CreateEffectsSurface(GraphicsSurface s);

        public abstract string[] GetFontFamilyNames();

        public abstract GraphicsFont[] GetFonts();

        public abstract GraphicsVertexDescription CreateTextVertex(GraphicsTextPropertiesBase props, string text);

        public abstract GraphicsUserInterface GetUserInterface();

        public abstract GraphicsShapeResource CreateShape(GraphicsShapeProperties props);

        public abstract GraphicsBitmapResource CreateBitmap(GraphicsBitmapGeneratorProperties props);

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual object OpenShared2(IntPtr handle)
        {
            return null;
        }

        /// <summary>
        /// The cache is created for this device at construction and passed to AddDisp, so every
        /// device starts with its own cache.
        /// </summary>
        public GraphicsDevice(GraphicsRational fps)
        {
            m_BitmapCache = new GraphicsBitmapCache(this);
            m_FPS = fps;
            m_Quality = GraphicsQuality.High;
            AddDisp(m_BitmapCache);
        }

        public bool IsDesignMode { get; set; }

        public string DeviceId { get; set; }

        public GraphicsBitmapCache BitmapCache
        {
            get
            {
                return m_BitmapCache;
            }
        }

        public GraphicsRational FrameRate
        {
            get
            {
                return m_FPS;
            }
        }

        /// <summary>
        /// Read-only to callers; subclasses change it through m_Quality.
        /// </summary>
        public GraphicsQuality Quality
        {
            get
            {
                return m_Quality;
            }
        }
	}
}
