using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GraphicsEngine;

namespace D2DEngine
{
    /// <summary>
    /// GDI 设备.
    /// </summary>
    public class GDIDevice : Win32Device
    {
        /// <summary>
        /// 上下文.
        /// </summary>
        private GDIContext m_Context;

        /// <summary>
        /// 创建位图.
        /// </summary>
        /// <param name="s">表面.</param>
        /// <returns>图像资源.</returns>
        public override GraphicsBitmapResource CreateBitmap(GraphicsSurface s)
        {
            // The bitmap wraps the surface's own GDI bitmap; the false flag is passed for this
            // shared case, while file and stream loads pass true.
            GDISurface gs = (GDISurface)s;
            return new GDIBitmap(s.Size, null, gs.Bitmap, false);
        }

        /// <summary>
        /// 创建图像.
        /// </summary>
        /// <param name="filename">文件名.</param>
        /// <returns>图像.</returns>
        public override GraphicsBitmapResource CreateBitmap(string filename)
        {
            // Bitmap.FromFile keeps the file locked while the image is alive.
            Bitmap b = (Bitmap)Bitmap.FromFile(filename);
            return new GDIBitmap(new GraphicsSize(b.Size.Width, b.Size.Height), filename, b, true);
        }

        /// <summary>
        /// 创建画刷.
        /// </summary>
        /// <param name="props">画刷属性.</param>
        /// <returns>画刷.</returns>
        public override GraphicsBrushResource CreateBrush(GraphicsBrushProperties props)
        {
            return new GDIBrush(props);
        }

        /// <summary>
        /// 创建特效.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>特效.</returns>
        public override GraphicsEffectResource CreateEffect(GraphicsEffectProperties props)
        {
            return new GDIEffect(props);
        }

        /// <summary>
        /// 创建描边样式.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>描边样式.</returns>
        public override GraphicsStrokeStyleResource CreateStrokeStyle(GraphicsStrokeStyleProperties props)
        {
            // Stroke properties are not read; every style is an empty placeholder.
            return new GDIStrokeStyle();
        }

        /// <summary>
        /// 创建曲面.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>曲面.</returns>
        public override GraphicsSurface CreateSurface(GraphicsSurfaceProperties props)
        {
            return new GDISurface(props);
        }

        /// <summary>
        /// 创建交换链.
        /// </summary>
        /// <param name="w">窗口.</param>
        /// <returns>交换链.</returns>
        public override GraphicsSwapChain CreateSwapChain(GraphicsWindow w)
        {
            return new GDISwapChain(this, w);
        }

        /// <summary>
        /// 创建文本.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>文本.</returns>
        public override GraphicsText CreateText(GraphicsTextProperties props)
        {
            return new GDIText(props);
        }

        /// <summary>
        /// 创建变形.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>变形.</returns>
        public override GraphicsTransformResource CreateTransform(GraphicsTransformProperties props)
        {
            return new GDITransform(props);
        }

        /// <summary>
        /// 创建顶点缓存.
        /// </summary>
        /// <param name="v">顶点描述.</param>
        /// <returns>顶点缓存.</returns>
        public override GraphicsVertexBufferResource CreateVertexBuffer(GraphicsVertexDescription v)
        {
            // Vertex buffers use the base resource type, as nothing on this device draws vertices.
            return new GraphicsVertexBufferResource(v);
        }

        /// <summary>
        /// 获取上下文.
        /// </summary>
        /// <returns>上下文.</returns>
        public override GraphicsContext GetContext()
        {
            // A single context is created with the device and returned on every call.
            return m_Context;
        }

        /// <summary>
        /// 获取字体名.
        /// </summary>
        /// <returns>字体名.</returns>
        public override string[] GetFontFamilyNames()
        {
            List<string> names=new List<string>();
            // Only the family names of installed fonts are collected.
            FontFamily[] ffs = FontFamily.Families;
            foreach (FontFamily f in ffs)
            {
                names.Add(f.Name);
            }
            return names.ToArray();
        }

        /// <summary>
        /// 获取字体.
        /// </summary>
        /// <returns>字体.</returns>
        public override GraphicsFont[] GetFonts()
        {
            // The result is always an empty array.
            return new List<GraphicsFont>().ToArray();
        }

        /// <summary>
        /// 初始化 GDI 设备.
        /// </summary>
        /// <param name="fps">刷新率.</param>
        public GDIDevice(GraphicsRational fps):base(fps)
        {
            m_Context = new GDIContext(this);
        }

        /// <summary>
        /// 创建特效表面.
        /// </summary>
        /// <param name="s">曲面.</param>
        /// <returns>特效表面.</returns>
        public override GraphicsEffectSurface CreateEffectsSurface(GraphicsSurface s)
        {
            return new GDIEffectSurface((GDISurface)s);
        }

        /// <summary>
        /// 创建位图.
        /// </summary>
        /// <param name="filename">文件名.</param>
        /// <param name="s">流.</param>
        /// <returns>位图.</returns>
        public override GraphicsBitmapResource CreateBitmap(string filename, Stream s)
        {
            // GDI+ may read from the stream for the bitmap's whole lifetime, so the caller keeps
            // it open.
            Bitmap b = (Bitmap)Bitmap.FromStream(s);
            return new GDIBitmap(new GraphicsSize(b.Size.Width, b.Size.Height), filename, b, true);
        }
        /// <summary>
        /// 创建文本顶点.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <param name="text">文本.</param>
        /// <returns>顶点.</returns>
        public override GraphicsVertexDescription CreateTextVertex(GraphicsTextPropertiesBase props, string text)
        {
            // CreateTextVertex, CreateShape and the object bitmap return null, so
            // callers need to handle null.
            return null;
        }

        /// <summary>
        /// 创建形状.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>资源.</returns>
        public override GraphicsShapeResource CreateShape(GraphicsShapeProperties props)
        {
            return null;
        }

        /// <summary>
        /// 创建位图.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>位图.</returns>
        public override GraphicsBitmapResource CreateBitmap(GraphicsBitmapGeneratorProperties props)
        {
            // QR codes are drawn by ZXing as on the Direct2D device (no quiet zone, UTF-8 text);
            // every other generator type returns null.
            if (props.Type != GraphicsBitmapGeneratorType.QRCode)
            {
                return null;
            }
            var hints = new Dictionary<ZXing.EncodeHintType, object>();
            hints.Add(ZXing.EncodeHintType.MARGIN, 0);
            hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            var matrix = new ZXing.MultiFormatWriter().encode(props.Value, ZXing.BarcodeFormat.QR_CODE, props.Size.Width, props.Size.Height, hints);
            Bitmap b = new ZXing.BarcodeWriter().Write(matrix);
            return new GDIBitmap(new GraphicsSize(b.Width, b.Height), "qr:" + Guid.NewGuid().ToString(), b, true);
        }

        /// <summary>
        /// 创建位图.
        /// </summary>
        /// <param name="bitmap">位图.</param>
        /// <param name="stride">步长.</param>
        /// <returns>位图.</returns>
        public override GraphicsBitmapResource CreateBitmap(object bitmap, int stride)
        {
            return null;
        }

        /// <summary>
        /// 创建位图.
        /// </summary>
        /// <param name="intPtr">指针.</param>
        /// <param name="pixelWidth">像素宽度.</param>
        /// <param name="pixelHeight">像素高度.</param>
        /// <param name="stride">步长.</param>
        /// <returns>位图.</returns>
        public override GraphicsBitmapResource CreateBitmap(IntPtr intPtr, int pixelWidth, int pixelHeight, int stride)
        {
            if (intPtr == IntPtr.Zero) return null;
            // 32-bit BGRA rows of stride bytes (a video frame), copied, so the memory may be freed.
            using (Bitmap view = new Bitmap(pixelWidth, pixelHeight, stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, intPtr))
            {
                return new GDIBitmap(new GraphicsSize(pixelWidth, pixelHeight), null, new Bitmap(view), true);
            }
        }
    }
}
