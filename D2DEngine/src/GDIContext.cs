/*
 * Implements the engine's drawing context on GDI+. BeginRender (antialiased, high quality) or
 * BeginCompose (high speed, cleared to the background colour) stores the target surface and a
 * Graphics on its bitmap in two fields. Every Draw and Fill call then draws through those fields.
 * EndRender or EndCompose disposes that Graphics, so drawing calls belong between a Begin and its
 * End. Shape calls turn the engine brush into a GDI+ brush placed over the shape and dispose it at
 * once, while opacity attributes for DrawModel are cached per opacity value until disposal.
 */
using GraphicsEngine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace D2DEngine
{
    /// <summary>
    /// GDI 上下文.
    /// </summary>
    public class GDIContext : GraphicsContext
    {
        /// <summary>
        /// GDI的图形.
        /// </summary>
        private Graphics m_Graphics;
        /// <summary>
        /// 目标.
        /// </summary>
        private GDISurface m_RenderTarget;
        /// <summary>
        /// 透明度属性.
        /// </summary>
        private Dictionary<float,ImageAttributes> m_OpacityAttributes;

        /// <summary>
        /// 开始组合.
        /// </summary>
        /// <param name="rt">渲染目标.</param>
        public override void BeginCompose(GraphicsRenderTarget rt)
        {
            // The cast expects a surface made by the GDI device; any other surface type throws
            // InvalidCastException.
            m_RenderTarget = (GDISurface)rt.Surface;
            // This Graphics stays in m_Graphics for every later draw call and is disposed by
            // EndCompose.
            m_Graphics = Graphics.FromImage(m_RenderTarget.Bitmap);
            // Compositing favours speed: high-speed blending and no antialiasing.
            m_Graphics.CompositingQuality = CompositingQuality.HighSpeed;
            m_Graphics.SmoothingMode = SmoothingMode.HighSpeed;
            // Compositing starts from the target's background colour (transparent unless the
            // caller sets one), so layers left undrawn show it and no earlier frame stays behind.
            m_Graphics.Clear(GDIHelper.ToColor(rt.BackgroundColor));
        }

        /// <summary>
        /// 开始渲染.
        /// </summary>
        /// <param name="s">表面.</param>
        public override void BeginRender(GraphicsSurface s)
        {
            // Unlike BeginCompose, nothing is cleared, so new drawing lands on top of the
            // surface's existing pixels.
            m_RenderTarget = (GDISurface)s;
            m_Graphics = Graphics.FromImage(m_RenderTarget.Bitmap);
            // Shape edges are antialiased and blending uses high quality for rendering.
            m_Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            m_Graphics.CompositingQuality = CompositingQuality.HighQuality;
        }

        /// <summary>
        /// 清除.
        /// </summary>
        /// <param name="s">表面.</param>
        /// <param name="c">颜色.</param>
        public override void Clear(GraphicsSurface s, ColorF c)
        {
            // A short-lived Graphics of its own is used, so this works outside a Begin/End pair
            // and leaves m_Graphics untouched.
            GDISurface surface = (GDISurface)s;
            Color color = GDIHelper.ToColor(c);
            using (Graphics g = Graphics.FromImage(surface.Bitmap))
            {
                g.Clear(color);
            }
        }

        /// <summary>
        /// 复制.
        /// </summary>
        /// <param name="src">源.</param>
        /// <param name="dst">目标.</param>
        public override void CopySurface(GraphicsSurface src,GraphicsSurface dst)
        {
            GDISurface d = (GDISurface)dst;
            GDISurface s = (GDISurface)src;
            using (Graphics g=Graphics.FromImage(d.Bitmap))
            {
                // The source is drawn at the destination's top-left with the default source-over
                // blending, so its alpha mixes with what dst already holds; parts larger than dst
                // are clipped.
                g.DrawImage(s.Bitmap, Point.Empty);
            }
        }

        /// <summary>
        /// 创建渲染目标.
        /// </summary>
        /// <param name="props">属性.</param>
        /// <returns>渲染目标.</returns>
        public override GraphicsRenderTarget CreateRenderTarget(GraphicsRenderTargetProperties props)
        {
            // The new surface comes from the device (m_Device) with the size from props, and is
            // wrapped together with the requested quality and alpha type.
            return new GDIRenderTarget(m_Device.CreateSurface(GraphicsSurfaceProperties.Create(props)),props.Quality,props.AlphaType);
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawBitmap(GraphicsBitmapProperties props)
        {
            GDIBitmap b = (GDIBitmap)props.Bitmap;
            if (b != null)
            {
                // Source is given in 0..1 fractions of the bitmap: Source (0.5, 0, 0.5, 1) on a
                // 200×100 bitmap gives pixels (100, 0, 100, 100), the right half.
                RectangleF s = new RectangleF(props.Source.X * b.Size.Width, props.Source.Y * b.Size.Height, props.Source.Width * b.Size.Width, props.Source.Height * b.Size.Height);
                // Destination fractions scale by the current target's size, so m_RenderTarget must
                // already be set by a Begin call.
                RectangleF d = new RectangleF(props.Destination.X * m_RenderTarget.Size.Width, props.Destination.Y * m_RenderTarget.Size.Height, props.Destination.Width * m_RenderTarget.Size.Width, props.Destination.Height * m_RenderTarget.Size.Height);
                // The source rectangle is stretched to fill the destination rectangle.
                m_Graphics.DrawImage(b.Bitmap, d, s, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawEffect(GraphicsDrawEffectProperties props)
        {
            GDIEffectSurface eff = (GDIEffectSurface)props.Surface;
            if(eff!=null)
            {
                GDISurface s = eff.Surface;
                if(s!=null)
                {
                    // With GDIEffectSurface's rectangle, which starts at (0, 0), the offset below
                    // is zero and the image is drawn at the origin.
                    GraphicsRectangleF rect = eff.GetRectangle();
                    // The checked casts throw OverflowException if a rounded coordinate does not
                    // fit in an int.
                    Point d = new Point(checked((int)Math.Round(-rect.X)), checked((int)Math.Round(-rect.Y)));
                    m_Graphics.DrawImage(s.Bitmap, d);
                }
            }
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawEllipse(GraphicsEllipseProperties props)
        {
            // A brush whose resource is null draws nothing.
            GDIBrush brush = (GDIBrush)props.Brush.GetResource();
            if (brush != null)
            {
                // The ellipse's bounding box comes from centre and radii: centre (50, 40) with
                // radius (20, 10) gives box (30, 30, 40, 20).
                RectangleF rect = new RectangleF();
                rect.X = props.Point.X-props.Radius.X;
                rect.Y = props.Point.Y-props.Radius.Y;
                rect.Width = props.Radius.X * 2;
                rect.Height = props.Radius.Y * 2;
                // The brush gets the box's size and position, so its fill lines up with the shape.
                using (Brush gbrush=brush.CreateBrush(rect.Width, rect.Height, rect.X, rect.Y))
                {
                    // The pen width is StrokeWidth, and GDI+ centres the stroke on the ellipse
                    // outline.
                    using (Pen pen=new Pen(gbrush, props.StrokeWidth))
                    {
                        m_Graphics.DrawEllipse(pen, rect);
                    }
                }
            }
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawFillShape(GraphicsDrawShapeProperties props)
        {
            
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawLine(GraphicsLineProperties props)
        {
            GDIBrush brush = (GDIBrush)props.Brush.GetResource();
            if (brush != null)
            {
                // For lines the brush is sized StrokeWidth by StrokeWidth and gets no position.
                using (Brush gbrush = brush.CreateBrush(props.StrokeWidth, props.StrokeWidth))
                {
                    using (Pen pen = new Pen(gbrush, props.StrokeWidth))
                    {
                        PointF p0 = new PointF(props.Point0.X, props.Point0.Y), p1 = new PointF(props.Point1.X, props.Point1.Y);
                        m_Graphics.DrawLine(pen, p0, p1);
                    }
                }
            }
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawModel(GraphicsModelProperties props)
        {
            // A mask-defining (Write) draw draws nothing on this renderer.
            if (props.MaskMode == GraphicsMaskMode.Write)
            {
                return;
            }
            GDISurface s = (GDISurface)props.Surface;
            // An opacity of zero or less draws nothing.
            if(s!=null&&props.Opacity>0)
            {
                // The whole model surface is the source.
                RectangleF sr = new RectangleF(0, 0, s.Size.Width, s.Size.Height);
                // The destination is rounded to whole pixels with banker's rounding: Location
                // (10.4, 20.6) and Dimensions (99.5, 50) give (10, 21, 100, 50).
                Rectangle dr = new Rectangle(checked((int)Math.Round(props.Location.X)), checked((int)Math.Round(props.Location.Y)), checked((int)Math.Round(props.Dimensions.X)), checked((int)Math.Round(props.Dimensions.Y)));
                // Only an opacity of exactly 1 skips the colour matrix; every other positive value
                // goes through the cached attributes.
                if (props.Opacity == 1)
                {
                    m_Graphics.DrawImage(s.Bitmap, dr, sr.X, sr.Y, sr.Width, sr.Height, GraphicsUnit.Pixel);
                }
                else
                {
                    m_Graphics.DrawImage(s.Bitmap, dr, sr.X, sr.Y, sr.Width, sr.Height, GraphicsUnit.Pixel,GetOpacityAttributes(props.Opacity));
                }
            }
        }

        /// <summary>
        /// 获取透明度属性.
        /// </summary>
        /// <param name="o">透明度.</param>
        /// <returns>属性.</returns>
        private ImageAttributes GetOpacityAttributes(float o)
        {
            // Entries are keyed by exact float value, so each distinct opacity adds one
            // ImageAttributes that stays until DisposeInternal.
            if (m_OpacityAttributes.ContainsKey(o) is false)
            {
                ColorMatrix matrix = new ColorMatrix();
                matrix.Matrix00 = 1;
                matrix.Matrix11 = 1;
                matrix.Matrix22 = 1;
                // The matrix keeps R, G and B and scales alpha by o: alpha 200 with o = 0.5
                // becomes 100.
                matrix.Matrix33 = o;
                matrix.Matrix44 = 1;
                ImageAttributes attr = new ImageAttributes();
                attr.SetColorMatrix(matrix);
                m_OpacityAttributes.Add(o, attr);
            }
            return m_OpacityAttributes[o];
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void DrawRectangle(GraphicsRectangleProperties props)
        {
            // A brush whose resource is null draws nothing.
            GDIBrush brush = (GDIBrush)props.Brush.GetResource();
            if (brush != null)
            {
                using (Brush gbrush = brush.CreateBrush(props.Rectangle.Width, props.Rectangle.Height, props.Rectangle.X, props.Rectangle.Y))
                {
                    using (Pen pen = new Pen(gbrush, props.StrokeWidth))
                    {
                        // If either radius is positive, the outline follows the rounded path from
                        // GDIEX; otherwise a plain rectangle is drawn.
                        if (props.Radius.X > 0 | props.Radius.Y > 0)
                        {
                            GDIEX.DrawRoundedRectangle(m_Graphics, pen, new RectangleF(props.Rectangle.X, props.Rectangle.Y, props.Rectangle.Width, props.Rectangle.Height), new PointF(props.Radius.X, props.Radius.Y) );
                        }
                        else
                        {
                            m_Graphics.DrawRectangle(pen, props.Rectangle.X, props.Rectangle.Y, props.Rectangle.Width, props.Rectangle.Height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 绘图.
        /// </summary>
        /// <param name="t">文本.</param>
        public override void DrawText(GraphicsText t, float x, float y)
        {
            // Only the stroke brush is read null-conditionally, so FillBrush itself must be set; a
            // null FillBrush throws NullReferenceException.
            GDIBrush fill = (GDIBrush)t.Properties.FillBrush.GetResource();
            GDIBrush stroke = (GDIBrush)t.Properties.StrokeBrush?.GetResource();
            // Text is drawn when at least one of fill and stroke has a resource.
            if(fill!=null|stroke!=null)
            {
                FontStyle style = FontStyle.Regular;
                // GDI+ has only regular and bold here, so DemiBold and heavier weights all map to
                // bold.
                if(t.Properties.FontWeight>=GraphicsFontWeight.DemiBold)
                {
                    style = FontStyle.Bold;
                }
                // The text is turned into a path once, so the fill and the outline follow the same
                // glyph outlines.
                using (GraphicsPath path=new GraphicsPath())
                {
                    // GDI+ throws ArgumentException when no installed font family has this name.
                    using (FontFamily family=new FontFamily(t.Properties.FontFamily))
                    {
                        // FontSize is the em height in world units, the string starts at (x, y),
                        // and the null format means default layout.
                        path.AddString(t.Text, family, (int)style, t.Properties.FontSize, new PointF(x, y), null);
                        if(fill!=null)
                        {
                            // Text brushes are created at 1×1 with no position, not sized to the
                            // text.
                            using (Brush gbrush=fill.CreateBrush(1, 1))
                            {
                                m_Graphics.FillPath(gbrush, path);
                            }
                        }
                        // A zero thickness draws no outline (GDI+ would draw it 1 pixel wide).
                        if (stroke != null && t.Properties.StrokeThickness > 0)
                        {
                            using (Brush gbrush = stroke.CreateBrush(1, 1))
                            {
                                using(Pen pen=new Pen(gbrush, t.Properties.StrokeThickness))
                                    m_Graphics.DrawPath(pen, path);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 释放资源.
        /// </summary>
        protected override void DisposeInternal()
        {
            // Each cached ImageAttributes is disposed before the cache is dropped; the loop only
            // reads the dictionary, and Clear runs afterwards.
            if(m_OpacityAttributes!=null)
            {
                foreach(float key in m_OpacityAttributes.Keys)
                {
                    m_OpacityAttributes[key].Dispose();
                }
                m_OpacityAttributes.Clear();
                m_OpacityAttributes = null;
            }
            // The base class releases its own resources after the cache is gone.
            base.DisposeInternal();
        }

        /// <summary>
        /// 结束组合.
        /// </summary>
        public override void EndCompose()
        {
            // Only the Graphics is disposed; m_Graphics keeps the disposed object, so the next
            // drawing needs a new Begin.
            m_Graphics.Dispose();
        }

        /// <summary>
        /// 结束渲染.
        /// </summary>
        public override void EndRender()
        {
            // Ends the BeginRender session the same way; the target's bitmap keeps what was drawn.
            m_Graphics.Dispose();
        }

        /// <summary>
        /// 填充椭圆.
        /// </summary>
        /// <param name="props">属性.</param>
        public override void FillEllipse(GraphicsEllipseProperties props)
        {
            // A brush whose resource is null draws nothing.
            GDIBrush brush = (GDIBrush)props.Brush.GetResource();
            if (brush != null)
            {
                RectangleF rect = new RectangleF();
                // This is the same centre-and-radius box as in DrawEllipse: centre (50, 40) with
                // radius (20, 10) gives (30, 30, 40, 20).
                rect.X = props.Point.X-props.Radius.X;
                rect.Y = props.Point.Y-props.Radius.Y;
                rect.Width = props.Radius.X * 2;
                rect.Height = props.Radius.Y * 2;
                using (Brush gbrush=brush.CreateBrush(rect.Width, rect.Height, rect.X, rect.Y))
                {
                    m_Graphics.FillEllipse(gbrush, rect);
                }
            }
        }
        
        /// <summary>
        /// 填充矩形.
        /// </summary>
        /// <param name="props">矩形属性.</param>
        public override void FillRectangle(GraphicsRectangleProperties props)
        {
            GDIBrush brush = (GDIBrush)props.Brush.GetResource();
            if(brush!=null)
            {
                using (Brush gbrush=brush.CreateBrush(props.Rectangle.Width, props.Rectangle.Height, props.Rectangle.X, props.Rectangle.Y))
                {
                    // If either radius is positive, the fill takes GDIEX's rounded path; otherwise
                    // a plain rectangle is filled.
                    if( props.Radius.X>0|props.Radius.Y>0)
                    {
                        GDIEX.FillRoundedRectangle(m_Graphics,gbrush,new RectangleF(props.Rectangle.X, props.Rectangle.Y, props.Rectangle.Width, props.Rectangle.Height),new PointF(props.Radius.X,props.Radius.Y));
                    }
                    else
                    {
                        m_Graphics.FillRectangle(gbrush, props.Rectangle.X, props.Rectangle.Y, props.Rectangle.Width, props.Rectangle.Height);
                    }
                }
            }
        }

        /// <summary>
        /// 初始化 GDI 上下文.
        /// </summary>
        /// <param name="dev">设备.</param>
        public GDIContext(GDIDevice dev):base(dev)
        {
            // The cache is created here, so GetOpacityAttributes can be used right after
            // construction.
            m_OpacityAttributes = new Dictionary<float, ImageAttributes>();
        }
    }
}
