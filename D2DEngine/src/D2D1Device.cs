/*
 * Wraps a Direct3D 11 device with Direct2D and DirectWrite so the graphics engine can create
 * surfaces, bitmaps, brushes, stroke styles, effects, shapes, fonts and extruded 3D text meshes.
 * CreateContext builds a multithreaded Direct2D factory, a Direct2D device over the DXGI view of
 * the base Direct3D device, a single device context, and a DirectWrite factory; every later
 * factory method draws on these objects. The one device context is shared by all brushes, effects
 * and surfaces created here and by the D2D1Context returned from GetContext. Opacity masks, font
 * family names and font lists are built on first request and then cached for the device's
 * lifetime. DisposeInternal releases the Direct2D and DirectWrite objects before handing off to
 * the base class.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;
using SharpDX.Direct3D;
using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using SharpDX.Direct2D1;
using SharpDX.Mathematics;
using SharpDX.Mathematics.Interop;

using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using static D2DEngine.COMWrapper;
using System.Windows.Media.Imaging;
using GraphicsEngine;
using ZXing;
using ZXing.Common;
using SharpDX.DirectWrite;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Factory = SharpDX.Direct2D1.Factory;
using Factory1 = SharpDX.Direct2D1.Factory1;
using Device = SharpDX.Direct2D1.Device;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using FactoryType = SharpDX.Direct2D1.FactoryType;
using SolidColorBrush = SharpDX.Direct2D1.SolidColorBrush;
using StrokeStyle = SharpDX.Direct2D1.StrokeStyle;
using StrokeStyleProperties = SharpDX.Direct2D1.StrokeStyleProperties;
using DashStyle = SharpDX.Direct2D1.DashStyle;
using CapStyle = SharpDX.Direct2D1.CapStyle;



namespace D2DEngine
{
    /// <summary>
    /// Direct2D-backed device layered on D3D11Device; every resource it creates is bound to
    /// m_D2Context, so resources from one instance are not meant to be mixed with another.
    /// </summary>
    public class D2D1Device : D3D11Device
    {
        /// <summary>
        /// Multithreaded Direct2D factory, used for the device, stroke styles, path geometries and
        /// 3D text rendering.
        /// </summary>
        private Factory1 m_Factory;
        private Device m_D2Device;
        private DeviceContext m_D2Context;
        /// <summary>
        /// The same object as the base class's m_DContext, kept here with its concrete type so the
        /// internal drawing calls need no cast.
        /// </summary>
        private D2D1Context m_Context;
        private SharpDX.DirectWrite.Factory m_DWFactory;
        /// <summary>
        /// Sorted family names, filled on the first call to GetFontFamilyNames and returned
        /// unchanged afterwards.
        /// </summary>
        private string[] m_FontFamilyCache;
        private GraphicsFont[] m_FontCache;
        /// <summary>
        /// Opacity mask bitmaps keyed by the exact depth value; two depths that differ only by
        /// float rounding get separate masks.
        /// </summary>
        private Dictionary<float, D2D1Bitmap> m_OpacityMasks;

        internal Factory1 Factory
        {
            get
            {
                return this.m_Factory;
            }
        }

        internal SharpDX.DirectWrite.Factory DWFactory
        {
            get
            {
                return this.m_DWFactory;
            }
        }

        internal DeviceContext D2Context
        {
            get
            {
                return this.m_D2Context;
            }
        }

        /// <summary>
        /// Requires m_DWFactory to exist already, because GetFontFamilyNames reads it;
        /// CreateContext must therefore have run during base construction.
        /// </summary>
        public D2D1Device(GraphicsRational fps, bool warp) : base(fps, warp)
        {
            m_OpacityMasks = new Dictionary<float, D2D1Bitmap>();
            this.GetFontFamilyNames();
        }

        protected override void CreateContext()
        {
            // The Factory1 interface GUID is passed to the raw CreateFactory call so the returned
            // pointer can be wrapped directly as a Factory1.
            Guid guid = typeof(Factory1).GUID;
            SharpDX.DXGI.Device idevice = null;
            try
            {
                FactoryOptions factoryOptions;

                factoryOptions = default(FactoryOptions);
                IntPtr factory1Ref = default(IntPtr);


                // MultiThreaded lets the factory and its resources be used from more than one
                // thread under Direct2D's own locking.
                SharpDX.Direct2D1.D2D1.CreateFactory(FactoryType.MultiThreaded, guid, factoryOptions, out factory1Ref);

                this.m_Factory = new Factory1(factory1Ref);


                // Direct2D is created over the DXGI view of the base Direct3D device, so both APIs
                // draw on the same GPU device.
                idevice = this.m_Device.QueryInterface<SharpDX.DXGI.Device>();
                this.m_D2Device = new Device(this.m_Factory, idevice);

            }
            catch (SharpDXException ex)
            {
                // A null factory means CreateFactory itself failed, so its HRESULT is put first in
                // the message; later failures only carry the exception text.
                if (this.m_Factory == null)
                {

                    throw new Exception("D2D1Device::CreateContext m_Factory is null err code is " + ex.HResult + "\n" + ex.ToString());
                }
                else
                {
                    throw new Exception("D2D1Device::CreateContext\n" + ex.ToString());
                }
                
                
            }
            finally
            {
                // Releases only this query's COM reference; the Direct2D device keeps its own
                // reference to the DXGI device.
                if (idevice != null) idevice.Dispose();
            }

            // One device context serves the whole device; it is created outside the try block, so
            // a failure here is not rewrapped.
            this.m_D2Context = new DeviceContext(this.m_D2Device, DeviceContextOptions.None);

            this.m_DContext = new D2D1Context(this, this.m_D2Context);
            this.m_Context = (D2D1Context)this.m_DContext;


            try
            {
                // A shared DirectWrite factory reuses the process-wide font cache; if it cannot be
                // created, an isolated factory is used instead.
                this.m_DWFactory = new SharpDX.DirectWrite.Factory(SharpDX.DirectWrite.FactoryType.Shared);
            }
            catch
            {
                this.m_DWFactory = new SharpDX.DirectWrite.Factory(SharpDX.DirectWrite.FactoryType.Isolated);
            }
        }
        /// <summary>
        /// Releases objects in reverse dependency order: DirectWrite, then the context, device and
        /// factory, and finally the base Direct3D objects. Each field is set to null, so a second
        /// call skips what is already gone.
        /// </summary>
        protected override void DisposeInternal()
        {
            if (m_DWFactory != null)
            {
                m_DWFactory.Dispose();
                m_DWFactory = null;
            }

            if (this.m_D2Context != null)
            {
                this.m_D2Context.Dispose();
                this.m_D2Context = null;
            }
            if (this.m_D2Device != null)
            {
                this.m_D2Device.Dispose();
                this.m_D2Device = null;
            }
            if (this.m_Factory != null)
            {
                this.m_Factory.Dispose();
                this.m_Factory = null;
            }
            base.DisposeInternal();
        }

        public override GraphicsSurface CreateSurface(GraphicsSurfaceProperties props)
        {
            return CreateSurfaceInternal(props, true);
        }

        /// <summary>
        /// Only proxied render targets become D2D1Surface objects with fresh empty data; every
        /// other type, or a non-proxy request, is handled by the Direct3D base class.
        /// </summary>
        public override GraphicsSurface CreateSurfaceInternal(GraphicsSurfaceProperties props, bool proxy)
        {

            if (props.Type == GraphicsSurfaceType.RenderTarget && proxy)
            {
                return new D2D1Surface(this, props, m_D2Context, proxy, new GraphicsData());
            }
            else
            {
                return base.CreateSurfaceInternal(props, proxy);
            }
        }

        /// <summary>
        /// Always builds a proxied Direct2D surface seeded with the caller's data, whatever surface
        /// type the properties name.
        /// </summary>
        public GraphicsSurface CreateSurfaceFromData(GraphicsSurfaceProperties props, GraphicsData data)
        {
            return new D2D1Surface(this, props, m_D2Context, true, data);

        }
        
        /// <summary>
        /// Only the QRCode generator type is handled; any other type returns null. The QR code is
        /// rendered to a GDI bitmap, encoded as PNG in memory, then decoded through the stream
        /// overload.
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(GraphicsBitmapGeneratorProperties props)
        {


            GraphicsBitmapGeneratorType type = props.Type;

            switch (type)
            {
                case GraphicsBitmapGeneratorType.QRCode:
                    {
                        BarcodeWriter writer = new BarcodeWriter();
                        writer.Format = BarcodeFormat.QR_CODE;
                        writer.Options = new EncodingOptions
                        {
                            Height = props.Size.Width,
                            Width = props.Size.Height,
                        };

                        Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
                        // A margin of 0 removes the quiet zone, so the code fills the full
                        // requested size, and UTF-8 allows non-ASCII payloads.
                        hints.Add(EncodeHintType.MARGIN, 0);
                        hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
                        var matrix = new ZXing.MultiFormatWriter().encode(props.Value, BarcodeFormat.QR_CODE, props.Size.Width ,props.Size.Height, hints);
                        using (System.Drawing.Bitmap bitmap = writer.Write(matrix))
                        {
                            // The matrix and hints are cleared once the GDI bitmap holds the
                            // pixels, because only the bitmap is needed from here on.
                            matrix.clear();
                            hints.Clear();

                            using (MemoryStream ms = new MemoryStream())
                            {
                                bitmap.Save(ms, ImageFormat.Png);
                                // Rewinds the stream after Save so the decoder starts reading at
                                // the first PNG byte.
                                ms.Position = 0;
                                // Each QR bitmap gets a unique "qr:" name built from a new GUID,
                                // so two codes with the same text still get different names.
                                string filename = "qr:" + Guid.NewGuid().ToString();
                                return CreateBitmap(filename, ms);

                            }
                        }
                    }
                default:
                    {
                        return null;
                    }


            }

            
        }




        /// <summary>
        /// Decodes the stream with WPFHelper; a failed decode returns null instead of throwing. The
        /// caller's filename becomes the bitmap's name.
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(string filename, System.IO.Stream m)
        {
            var surface = WPFHelper.CreateSurfaceFromStream(this, m);
            if (surface == null) return null;
            return new D2D1Bitmap(surface.Size, filename, (D2D1Surface)surface, true);
        }

        /// <summary>
        /// Only WPF BitmapSource objects are accepted; null or any other object type returns null.
        /// All of these bitmaps share the name "CachedBitmap:".
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(object bitmap, int stride)
        {
            if (bitmap == null) return null;
            BitmapSource wpfB = bitmap as BitmapSource;



            if (wpfB != null)
            {
                var surface = WPFHelper.CreateSurfaceFromBitmapSource(this, wpfB, stride);
                if (surface == null) return null;
                return new D2D1Bitmap(surface.Size, "CachedBitmap:", (D2D1Surface)surface, true);
            }

            return null;

        }

        /// <summary>
        /// Copies the pixels at intPtr into a new surface; a null pointer or a failed copy returns
        /// null.
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(IntPtr intPtr, int pixelWidth, int pixelHeight, int stride)
        {
            if (intPtr == IntPtr.Zero) return null;

            
            var surface = WPFHelper.CreateSurfaceFromIntPtr(this, intPtr, pixelWidth, pixelHeight, stride);
            if (surface == null) return null;
            // The name includes the pointer value, so bitmaps made from different buffers get
            // different names.
            var d = new D2D1Bitmap(surface.Size, "CachedBitmap:IntPtr:" + intPtr.ToString(),  (D2D1Surface)surface, true);
            // The source pointer is stored on the bitmap as Scan0, so the buffer is only valid
            // while its owner keeps it alive.
            d.Scan0 = intPtr;
            return d;
            
        }
        /// <summary>
        /// Loads the whole resource into memory, then decodes it through the stream overload.
        /// Relative paths and file: URIs are read from disk, and any other absolute URI is
        /// downloaded with WebClient.
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(string filename)
        {
            Uri uri = new Uri(filename, UriKind.RelativeOrAbsolute);
            using (var m = new System.IO.MemoryStream())
            {
                if (!uri.IsAbsoluteUri || uri.Scheme == Uri.UriSchemeFile)
                {
                    // An absolute file URI is read through its LocalPath; a relative path is
                    // passed to File.ReadAllBytes as given and resolved against the current
                    // directory.
                    var r = File.ReadAllBytes(uri.IsAbsoluteUri ? uri.LocalPath : filename);
                    m.Write(r, 0, r.Length);
                }
                else
                {
                    // an absolute URI, use webclient.
                    var wc = new WebClient();
                    var webData = wc.DownloadData(filename);

                    m.Write(webData, 0, webData.Length);
                }
                // Rewinds the stream after the writes so decoding starts at the first byte.
                m.Position = 0;


                return CreateBitmap(filename, m);
            }

        }

        public override GraphicsContext GetContext()
        {
            return this.m_Context;
        }

        public override GraphicsText CreateText(GraphicsTextProperties props)
        {
            return new D2D1Text(props, this);
        }

        /// <summary>
        /// Returns a cached 256x256 BGRA mask for the given depth, or builds one by filling a
        /// transparent render target with a vertical gradient. The mask stays transparent up to
        /// position 1 - depth and then fades to half-opaque white at the end. For example, depth
        /// 0.25 puts the stops at 0, 0.75 and 1, so only the last quarter of the gradient carries
        /// alpha.
        /// </summary>
        internal D2D1Bitmap GetOpacityMask(float depth)
        {
            if (m_OpacityMasks.ContainsKey(depth))
            {
                return m_OpacityMasks[depth];
            }

            GraphicsSurfaceProperties props = new GraphicsSurfaceProperties();
            props.Size = new GraphicsSize(256, 256);
            props.Type = GraphicsSurfaceType.RenderTarget;
            props.PixelFormat = GraphicsPixelFormat.BGRA;

            D2D1Surface surface = (D2D1Surface)this.CreateSurface(props);

            // The new target is cleared to transparent before drawing, so areas the gradient
            // leaves uncovered are empty in the mask.
            this.m_Context.Clear(surface, ColorF.Transparent);


            GraphicsBrushProperties brushProperties = new GraphicsBrushProperties();
            brushProperties.Type = GraphicsBrushType.LinearGradient;
            brushProperties.StartPoint = new GraphicsVector2(0, 0);
            brushProperties.EndPoint = new GraphicsVector2(0, 1);
            brushProperties.Stops = new[] { new GraphicsGradientStop(), new GraphicsGradientStop(), new GraphicsGradientStop() };
            brushProperties.Stops[0].Color = ColorF.Transparent;
            brushProperties.Stops[0].Position = 0;
            brushProperties.Stops[1].Color = ColorF.Transparent;
            brushProperties.Stops[1].Position = (1 - depth);
            brushProperties.Stops[2].Color = ColorF.FromARGB(0.5f, 1, 1, 1);
            brushProperties.Stops[2].Position = 1;


            // The stops are registered with the base class's disposal list so they are released
            // along with the device.
            base.AddDisp(brushProperties.Stops[0]);
            base.AddDisp(brushProperties.Stops[1]);
            base.AddDisp(brushProperties.Stops[2]);

            D2D1Bitmap bitmap;
            using (D2D1LinearGradientBrush brush = (D2D1LinearGradientBrush)this.CreateBrush(brushProperties))
            {
                GraphicsRectangleProperties rectangleProperties = new GraphicsRectangleProperties();
                rectangleProperties.Rectangle = new GraphicsRectangleF(0, 0, props.Size.Width, props.Size.Height);
                // The fill must sit inside a BeginRender/EndRender pair on the shared context, and
                // the brush is disposed only after EndRender.
                this.m_Context.BeginRender(surface);
                this.m_Context.FillRectangleInternal(brush, rectangleProperties);
                this.m_Context.EndRender();
            }




            // The mask is registered for disposal with the device and cached. The cache is never
            // trimmed, so each distinct depth adds one 256x256 bitmap for the device's lifetime.
            bitmap = new D2D1Bitmap(surface.Size, null, surface, true);
            base.AddDisp(bitmap);
            m_OpacityMasks.Add(depth, bitmap);
            return bitmap;
        }

        /// <summary>
        /// Maps the engine brush type onto a Direct2D brush bound to the shared context; any type
        /// not listed falls through to a solid brush that uses props.Color.
        /// </summary>
        public override GraphicsBrushResource CreateBrush(GraphicsBrushProperties props)
        {
            GraphicsBrushType type = props.Type;

            switch (type)
            {
                case GraphicsBrushType.LinearGradient:
                    {
                        // The stop collection is disposed in the finally block once the brush
                        // exists; the brush holds its own COM reference to the stops.
                        GradientStopCollection stops = this.CreateStopCollection(props);
                        try
                        {
                            LinearGradientBrushProperties brushProperties = default(LinearGradientBrushProperties);
                            brushProperties.StartPoint.X = props.StartPoint.X;
                            brushProperties.StartPoint.Y = props.StartPoint.Y;
                            brushProperties.EndPoint.X = props.EndPoint.X;
                            brushProperties.EndPoint.Y = props.EndPoint.Y;
                            Brush brush = null;
                            brush = new LinearGradientBrush(this.m_D2Context, brushProperties, stops);
                            return new D2D1LinearGradientBrush(brush, props);
                        }
                        finally
                        {
                            stops.Dispose();
                        }

                    }
                case GraphicsBrushType.RadialGradient:
                    {
                        GradientStopCollection stops = this.CreateStopCollection(props);
                        try
                        {
                            RadialGradientBrushProperties brushProperties = default(RadialGradientBrushProperties);

                            brushProperties.Center.X = props.Center.X;
                            brushProperties.Center.Y = props.Center.Y;
                            // CenterOffset moves the gradient origin relative to Center without
                            // moving the ellipse; RadiusX and RadiusY set the ellipse size.
                            brushProperties.GradientOriginOffset.X = props.CenterOffset.X;
                            brushProperties.GradientOriginOffset.Y = props.CenterOffset.Y;
                            brushProperties.RadiusX = props.Radius.X;
                            brushProperties.RadiusY = props.Radius.Y;
                            Brush brush = null;

                            brush = new RadialGradientBrush(this.m_D2Context, ref brushProperties, stops);
                            return new D2D1RadialGradientBrush(brush, props);
                        }
                        finally
                        {
                            stops.Dispose();
                        }

                    }

                case GraphicsBrushType.Bitmap:
                    {
                        // Requires props.Bitmap to resolve to a D2D1Bitmap; any other resource
                        // type makes the cast throw.
                        return this.CreateBitmapBrushInternal((D2D1Bitmap)props.Bitmap.GetResource(), props);

                    }


                default:
                    {
                        Brush b = null;
                        Color c = FromColorF(props.Color);
                        b = new SolidColorBrush(this.m_D2Context, c);
                        return new D2D1Brush(b, props);

                    }
            }

        }


        /// <summary>
        /// Passes the four channels straight to the SharpDX Color constructor in R, G, B, A order.
        /// </summary>
        private Color FromColorF(ColorF c)
        {
            Color v = new Color(c.R, c.G, c.B, c.A);
            return v;
        }


        /// <summary>
        /// The engine wrap values are cast directly to ExtendMode, which requires GraphicsWrap to
        /// share ExtendMode's numeric values. Linear interpolation smooths the bitmap when the
        /// brush scales it.
        /// </summary>
        internal D2D1BitmapBrush CreateBitmapBrushInternal(D2D1Bitmap b, GraphicsBrushProperties props)
        {

            BitmapBrushProperties brushProperties = default(BitmapBrushProperties);
            brushProperties.ExtendModeX = (SharpDX.Direct2D1.ExtendMode)props.WrapX;
            brushProperties.ExtendModeY = (SharpDX.Direct2D1.ExtendMode)props.WrapY;
            brushProperties.InterpolationMode = BitmapInterpolationMode.Linear;

            Brush brush = null;
            brush = new BitmapBrush(this.m_D2Context, b.Bitmap, brushProperties);
            // The wrapper keeps the source D2D1Bitmap alongside the brush.
            return new D2D1BitmapBrush(brush, props, b);

        }
        /// <summary>
        /// Copies every engine stop, in order, into a Direct2D array of the same length. Only WrapX
        /// decides how the gradient extends past its ends: Mirror and Wrap map across directly, and
        /// any other value clamps. WrapY is not read.
        /// </summary>
        private GradientStopCollection CreateStopCollection(GraphicsBrushProperties props)
        {
            GradientStopCollection v = null;
            SharpDX.Direct2D1.GradientStop[] stops = new SharpDX.Direct2D1.GradientStop[(props.Stops.Length - 1) + 1];

            {
                int loopTo = props.Stops.Length - 1;
                for (int i = 0; i <= loopTo; i++)
                {
                    stops[i].Color = (RawColor4)FromColorF(props.Stops[i].Color);
                    stops[i].Position = props.Stops[i].Position;
                }
            }

            ExtendMode extendmode = default(ExtendMode);
            extendmode = ExtendMode.Clamp;
            if (props.WrapX == GraphicsWrap.Mirror)
            {
                extendmode = ExtendMode.Mirror;
            }
            else if (props.WrapX == GraphicsWrap.Wrap)
            {
                extendmode = ExtendMode.Wrap;
            }

            // Stops are interpolated in sRGB with premultiplied alpha and stored at 8 bits per
            // channel.
            v = new GradientStopCollection1(m_D2Context, stops, ColorSpace.SRgb, ColorSpace.SRgb, BufferPrecision.PerChannel8UNorm, extendmode, ColorInterpolationMode.Premultiplied);
            return v;
        }

        /// <summary>
        /// Translates the engine dash style and dash cap into a Direct2D stroke style. An
        /// unrecognized dash style becomes Solid, and an unrecognized cap keeps default(CapStyle),
        /// which is Flat.
        /// </summary>
        public override GraphicsStrokeStyleResource CreateStrokeStyle(GraphicsStrokeStyleProperties props)
        {
            StrokeStyle strokeStyle = null;

            DashStyle dashstyle = default(DashStyle);
            CapStyle capstyle = default(CapStyle);

            switch (props.DashStyle)
            {
                case GraphicsDashStyle.Dash:
                    {
                        dashstyle = DashStyle.Dash;
                        break;
                    }
                case GraphicsDashStyle.Dot:
                    {
                        dashstyle = DashStyle.Dot;
                        break;
                    }
                case GraphicsDashStyle.DashDot:
                    {
                        dashstyle = DashStyle.DashDot;
                        break;
                    }
                case GraphicsDashStyle.DashDotDot:
                    {
                        dashstyle = DashStyle.DashDotDot;
                        break;
                    }
                default:
                    {
                        dashstyle = DashStyle.Solid;
                        break;
                    }
            }

            switch (props.DashCap)
            {
                case GraphicsDashCap.Flat:
                    {
                        capstyle = CapStyle.Flat;
                        break;
                    }
                case GraphicsDashCap.Round:
                    {
                        capstyle = CapStyle.Round;
                        break;
                    }
                case GraphicsDashCap.Square:
                    {
                        capstyle = CapStyle.Square;
                        break;
                    }
                case GraphicsDashCap.Triangle:
                    {
                        capstyle = CapStyle.Triangle;
                        break;
                    }
            }

            // The start and end caps are fixed at Square and joins at Miter with limit 10; only
            // the dash pattern and dash caps come from props.
            StrokeStyleProperties ssp = new StrokeStyleProperties()
            {

                StartCap = CapStyle.Square,
                EndCap = CapStyle.Square,
                LineJoin = LineJoin.Miter,
                MiterLimit = 10,
                DashCap = capstyle,
                DashStyle = dashstyle
            };

            strokeStyle = null;
            strokeStyle = new StrokeStyle(m_Factory, ssp);

            return new D2D1StrokeStyle(strokeStyle);
        }

        /// <summary>
        /// Creates a Direct2D built-in effect on the shared context, selected by class GUID for
        /// each engine effect type; unknown types return null. Only the blur and shadow cases set
        /// properties here, copying each value through a small unmanaged buffer into effect
        /// property slots.
        /// </summary>
        public override GraphicsEffectResource CreateEffect(GraphicsEffectProperties props)
        {


            Effect effect = null;
            switch (props.Type)
            {
                case GraphicsEffectType.GaussianBlur:
                    {
                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{1feb6d69-2fe6-4ac9-8c58-1d7f93e7a6a5}"));
                        // One 4-byte buffer is reused for both properties; the second value is
                        // written only after SetValue has read the first.
                        IntPtr arrayUnmanagedMemory = Marshal.AllocCoTaskMem(4);

                        Marshal.Copy(new float[] { props.BlurAmount }, 0, arrayUnmanagedMemory, 1);
                        effect.SetValue(0, PropertyType.Float, arrayUnmanagedMemory, 4);

                        Marshal.WriteInt32(arrayUnmanagedMemory, 1);
                        effect.SetValue(2, PropertyType.Int32, arrayUnmanagedMemory, 4);

                        // The buffer is freed right after the SetValue calls, so those calls must
                        // have read the data before returning.
                        Marshal.FreeCoTaskMem(arrayUnmanagedMemory);
                        return new D2D1Effect(this, effect, props);

                    }

                case GraphicsEffectType.Shadow:
                    {
                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{C67EA361-1863-4e69-89DB-695D3E9A5B6B}"));
                        // 16 bytes fits the four-float colour vector; the blur float earlier uses
                        // only the first 4 of them.
                        IntPtr arrayUnmanagedMemory = Marshal.AllocCoTaskMem(16);

                        Marshal.Copy(new float[] { props.BlurAmount }, 0, arrayUnmanagedMemory, 1);
                        effect.SetValue(0, PropertyType.Float, arrayUnmanagedMemory, 4);
                        // The colour is written in R, G, B, A order as a single Vector4 for
                        // property index 1.
                        Marshal.Copy(new float[] { props.Color.R, props.Color.G, props.Color.B, props.Color.A }, 0, arrayUnmanagedMemory, 4);
                        effect.SetValue(1, PropertyType.Vector4, arrayUnmanagedMemory, 16);
                        Marshal.FreeCoTaskMem(arrayUnmanagedMemory);
                        return new D2D1Effect(this, effect, props);
                    }

                case GraphicsEffectType.Composite:
                    {

                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{48FC9F51-F6AC-48F1-8B58-3B28AC46F76D}"));

                        return new D2D1Effect(this, effect, props);
                    }

                case GraphicsEffectType.FlipX:
                    {

                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{E8467B04-EC61-4B8A-B5DE-D4D73DEBEA5A}"));
                        return new D2D1Effect(this, effect, props);
                    }
                case GraphicsEffectType.FlipY:
                    {

                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{e8467b04-ec61-4b8a-b5de-d4d73debea5a}"));
                        return new D2D1Effect(this, effect, props);
                    }
                case GraphicsEffectType.Skew:
                    {

                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{6aa97485-6354-4cfc-908c-e4a74f62c96c}"));
                        return new D2D1Effect(this, effect, props);
                    }
                case GraphicsEffectType.Reflection:
                    {

                        effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{e8467b04-ec61-4b8a-b5de-d4d73debea5a}"));
                        return new D2D1Effect(this, effect, props);
                    }
                default:
                    {
                        return null;
                    }

            }

        }

        /// <summary>
        /// Returns the bare SharpDX effect without a D2D1Effect wrapper, so the caller owns it and
        /// must dispose it.
        /// </summary>
        public Effect Create2DAffineTransformEffect()
        {
            Effect effect = null;
            effect = new SharpDX.Direct2D1.Effect(D2Context, new Guid("{6AA97485-6354-4cfc-908C-E4A74F62C96C}"));
            return effect;
        }
        /// <summary>
        /// Wraps an existing surface as a bitmap; unlike the decoded bitmaps, it is built with
        /// false as the last argument.
        /// </summary>
        public override GraphicsBitmapResource CreateBitmap(GraphicsSurface s)
        {

            return new D2D1Bitmap(s.Size, null, (D2D1Surface)s, false);
        }




        /// <summary>
        /// Requires a D2D1Surface; the effect surface covers the full surface rectangle, starting
        /// at the origin.
        /// </summary>
        public override GraphicsEffectSurface CreateEffectsSurface(GraphicsSurface s)
        {
            var surface = (D2D1Surface)s;


            return new D2D1EffectSurface(m_Context, surface.Bitmap, new GraphicsRectangleF(0, 0, surface.Size.Width, surface.Size.Height), false);
        }


        /// <summary>
        /// Gathers the localized names of every family in the system font collection. Each COM
        /// object is disposed in its own finally block, so nothing leaks when a later call throws.
        /// Names are sorted but not de-duplicated, and the result is computed once and cached.
        /// </summary>
        public override string[] GetFontFamilyNames()
        {
            if (m_FontFamilyCache == null)
            {
                List<string> l = new List<string>();
                // Get the System font collection.

                SharpDX.DirectWrite.FontCollection FontCollection = null;
                // Passing true asks DirectWrite to check for newly installed fonts before the
                // collection is returned.
                FontCollection = m_DWFactory.GetSystemFontCollection(true);

                try
                {
                    // The count is compared as a long, so FontFamilyCount - 1 cannot wrap when the
                    // collection is empty.
                    for (int i = 0; i <= FontCollection.FontFamilyCount - 1L; i++)
                    {

                        // Get the font family.
                        SharpDX.DirectWrite.FontFamily FontFamily = null;
                        FontFamily = FontCollection.GetFontFamily(i);

                        if (FontFamily != null)
                        {
                            try
                            {
                                // Get a list of localized strings for the family name.
                                SharpDX.DirectWrite.LocalizedStrings FontFamilyNames = null;
                                if ((FontFamilyNames = FontFamily.FamilyNames) != null)
                                {
                                    try
                                    {
                                        // Get the names.
                                        var v = DWriteFontHelper.GetNames(FontFamilyNames);

                                        l.AddRange(v); // IEnumerable from an array 
                                    }
                                    finally
                                    {
                                        FontFamilyNames.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                if (FontFamily != null) FontFamily.Dispose();
                            }
                        }
                    }

                }
                finally
                {
                    if (FontCollection != null) FontCollection.Dispose();
                }


                // Sorting gives callers a stable alphabetical list regardless of the order
                // DirectWrite enumerates families.
                l.Sort();
                m_FontFamilyCache = l.ToArray();
            }
            return m_FontFamilyCache;

        }

        /// <summary>
        /// Builds an extruded 3D text mesh. The text is laid out at twice the requested font size
        /// and box size, and a custom renderer turns the glyph outlines into triangles. Each vertex
        /// then receives texture coordinates from its face orientation and a position mapped into
        /// normalized device coordinates. An empty tessellation returns null.
        /// </summary>
        public override GraphicsVertexDescription CreateTextVertex(GraphicsTextPropertiesBase props, string text)
        {
            // All layout dimensions are doubled by AA; for example a 100x50 box becomes 200x100
            // layout units.
            float AA = 2;

            SharpDX.DirectWrite.TextFormat textFormat = D2D1Text.CreateTextFormat(this, props, props.FontSize * AA);

            using (COMWrapper tf = new COMWrapper(textFormat))
            {
                DWRITE_TEXT_DECORATION_FORMAT decorationFormat1 = default(DWRITE_TEXT_DECORATION_FORMAT);
                DWRITE_TEXT_DECORATION_FORMAT decorationFormat2 = default(DWRITE_TEXT_DECORATION_FORMAT);
                D2D1Text.CreateDecorations(props, ref decorationFormat1, ref decorationFormat2);
                // The two decoration formats from CreateDecorations are passed in so the renderer
                // can build underline and strikethrough geometry along with the glyphs.
                DWriteTextRenderer3D renderer = new DWriteTextRenderer3D(this.m_Factory, this.m_D2Context, decorationFormat1, decorationFormat2);
                SharpDX.DirectWrite.TextLayout fullLayout = null;

                float w = props.Width * AA;
                float h = props.Height * AA;

                fullLayout = new SharpDX.DirectWrite.TextLayout(
                    this.m_DWFactory,
                    text,
                    textFormat,
                    w,
                    h
                    );

                using (COMWrapper layout = new COMWrapper(fullLayout))
                {
                    renderer.SetLayout(fullLayout);
                    fullLayout.Draw(renderer, 0, 0); // 0,0 = origin


                    float depth = props.Depth;
                    // Zero depth and zero width become 1 so the texture scaling below never
                    // divides by zero; h has no such guard.
                    if (depth == 0) depth = 1;
                    if (w == 0) w = 1;



                    var v = renderer.Vertex;

                    if (v.Length == 0) return null;

                    GraphicsVector normal = GraphicsVector.Zero;

                    for (int i = 0; i <= v.Length - 1; i++)
                    {
                        GraphicsVector gv = v[i].Position;
                        // Vertices come in triangles, so the normal of each triangle's first
                        // vertex orients all three.
                        if (i % 3 == 0) normal = v[i].Normal;
                        // 3次元正規化
                        if (normal.Z == 0)
                        {
                            //side 
                            if (Math.Abs(normal.Y) > Math.Abs(normal.X))
                            {
                                // Side faces with a mostly vertical normal keep X across the
                                // layout width and map the extrusion Z into Y, scaled by depth /
                                // h.
                                gv.X = gv.X / w;
                                gv.Y = (gv.Z / 2) * (depth / h);
                            }
                            else
                            {
                                // Side faces with a mostly horizontal normal keep Y across the
                                // layout height and map Z into X, scaled by depth / w.
                                gv.Y = gv.Y / h;
                                gv.X = (gv.Z / 2) * (depth / w);
                            }

                        }
                        else
                        {
                            // Front and back faces (normal Z non-zero) take planar texture
                            // coordinates, X / w and Y / h.
                            gv.X = gv.X / w;
                            gv.Y = gv.Y / h;
                        }


                        v[i].Texture = new GraphicsVector2(gv.X, gv.Y);

                        // Position is read again from the vertex because gv was overwritten for
                        // the texture coordinates.
                        gv = v[i].Position;
                        gv.X = gv.X / w;
                        gv.Y = gv.Y / h;
                        // 2次元修正NDC
                        gv.X *= 2; gv.X--;
                        // Maps 0..1 into -1..1 and flips Y so layout's downward Y axis points up.
                        // For example, Y 150 in a 200-unit layout gives 0.75, then 0.5, then -0.5.
                        gv.Y *= 2; gv.Y--;
                        gv.Y = -gv.Y;
                        v[i].Position = gv;

                    }
                    return new GraphicsVertexDescription(v, true, GraphicsVertexType.TriangleList);

                }
            }

        }

        /// <summary>
        /// Builds a closed, filled polygon from props.Points: a line from the first point to each
        /// later point in order, then closed back to the start. Null or empty points give an empty
        /// geometry that is still wrapped and returned.
        /// </summary>
        public override GraphicsShapeResource CreateShape(GraphicsShapeProperties props)
        {

            PathGeometry pathGeometry = new PathGeometry(this.m_Factory);
            GeometrySink sink = null;
            if ((sink = pathGeometry.Open()) != null)
            {
                try
                {


                    if (props.Points != null && props.Points.Length > 0)
                    {
                        RawVector2 point = new RawVector2()
                        {
                            X = props.Points[0].X,
                            Y = props.Points[0].Y
                        };

                        sink.BeginFigure(point, FigureBegin.Filled);
                        for (int i = 1; i <= props.Points.Length - 1; i++)
                        {

                            point.X = props.Points[i].X;
                            point.Y = props.Points[i].Y;
                            sink.AddLine(point);

                        }
                        sink.EndFigure(FigureEnd.Closed);

                    }

                }
                finally
                {
                    // The sink must be closed before it is disposed so the geometry is finalized;
                    // the finally block does this even if adding a figure throws.
                    sink.Close();
                    sink.Dispose();
                }
            }

            return new D2D1Shape(props, pathGeometry);
        }

        /// <summary>
        /// The font list is built from the DirectWrite factory on first use and returned from the
        /// cache afterwards.
        /// </summary>
        public override GraphicsFont[] GetFonts()
        {

            if (m_FontCache == null)
            {
                m_FontCache = DWriteFontHelper.GetFonts(m_DWFactory);
            }
            return m_FontCache;
        }


    }

}
