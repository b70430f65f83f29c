/*
 * Draws shapes, text, bitmaps and effect images onto a Direct2D device context for the engine's
 * generic drawing calls. BeginRender points the context at a surface's bitmap and opens a draw.
 * Each draw method then resolves the property object's brush, stroke style or shape into its
 * Direct2D resource and calls the matching context method. EndRender closes the draw and logs any
 * failure. Brushes are resized before each fill or stroke so bitmap brushes line up with what they
 * paint. The surface kept by BeginRender also sizes DrawBitmap's destination, so draw calls belong
 * between BeginRender and EndRender.
 */
using System;
using GraphicsEngine;
using Microsoft.VisualBasic;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace D2DEngine;

public class D2D1Context : D3D11Context
{
    private global::SharpDX.Direct2D1.DeviceContext m_D2Context;

    /// <summary>
    /// Kept from BeginRender so DrawBitmap can turn fractional destination coordinates into pixels.
    /// </summary>
    private GraphicsSurface m_RenderTarget;

    /// <summary>
    /// Interpolation used by DrawBitmap; effect images in DrawEffect always use linear.
    /// </summary>
    private InterpolationMode m_InterpolationMode = InterpolationMode.Linear;

    public D2D1Context(D3D11Device d, global::SharpDX.Direct2D1.DeviceContext c2)
        : base(d)
    {
        m_D2Context = c2;
    }

    public override void BeginRender(GraphicsSurface s)
    {
        m_RenderTarget = s;
        // The surface must be a D2D1Surface; any other type makes this cast throw before drawing
        // starts.
        m_D2Context.Target = ((D2D1Surface)s).Bitmap;
        m_D2Context.BeginDraw();
    }

    public override void EndRender()
    {
        long tag1 = 0L;
        long tag2 = 0L;
        // TryEndDraw reports failure as a result code instead of throwing, so a failed frame is
        // logged and rendering carries on.
        global::SharpDX.Result result = m_D2Context.TryEndDraw(out tag1, out tag2);
        if (!result.Success)
        {
            // The code is written in hexadecimal so it can be compared with published HRESUT
            // values.
            GraphicsLogging.WriteError(new Exception("EndDraw: " + Conversion.Hex(result.Code)), "EndRender");
        }
    }

    public override void DrawText(GraphicsText t, float x, float y)
    {
        if (t is D2D1Text d2D1Text)
        {
            // Text objects of any other type draw nothing.
            d2D1Text.Draw(x, y);
        }
        else if (t is TestD2DText testD2DText)
        {
            testD2DText.Draw(x, y);
        }
    }

    public void FillOpacityMask(D2D1Bitmap mask, D2D1Brush brush, GraphicsRectangleF dst)
    {
        // The source bounds cover the whole mask. The destination runs from dst.Left and dst.Top
        // to dst.Right and dst.Bottom.
        RawRectangleF bounds = new RawRectangleF(0f, 0f, mask.Size.Width, mask.Size.Height);
        RawRectangleF destinationRectangle = new RawRectangleF(dst.Left, dst.Top, dst.Right, dst.Bottom);
        // Direct2D requires aliased antialiasing for FillOpacityMask, so the mode is switched
        // around the call.
        m_D2Context.AntialiasMode = AntialiasMode.Aliased;
        m_D2Context.FillOpacityMask(mask.Bitmap, brush.Brush, OpacityMaskContent.Graphics, destinationRectangle, bounds);
        // This restores per-primitive mode whatever the mode was before the call.
        m_D2Context.AntialiasMode = AntialiasMode.PerPrimitive;
    }

    public override void DrawRectangle(GraphicsRectangleProperties props)
    {
        D2D1Brush d2D1Brush = (D2D1Brush)props.Brush.GetResource();
        if (d2D1Brush == null)
        {
            // A missing brush resource skips the draw silently, and so does a missing stroke style
            // below.
            return;
        }
        D2D1StrokeStyle d2D1StrokeStyle = (D2D1StrokeStyle)props.StrokeStyle.GetResource();
        if (d2D1StrokeStyle != null)
        {
            RoundedRectangle roundedRectangle = default(RoundedRectangle);
            roundedRectangle.Rect.Top = props.Rectangle.Top;
            roundedRectangle.Rect.Left = props.Rectangle.Left;
            roundedRectangle.Rect.Right = props.Rectangle.Right;
            roundedRectangle.Rect.Bottom = props.Rectangle.Bottom;
            roundedRectangle.RadiusX = props.Radius.X;
            roundedRectangle.RadiusY = props.Radius.Y;
            // The brush is fitted to the rectangle's size anchored at the origin, not at its Left
            // and Top; for a rectangle from (10,10) to (110,60) it spans (0,0) to (100,50).
            d2D1Brush.Resize(0f, 0f, props.Rectangle.Width, props.Rectangle.Height);
            if (props.CornerStyle == GraphicsCornerStyle.Square)
            {
                // Square corners ignore the radii and draw a plain rectangle.
                m_D2Context.DrawRectangle(roundedRectangle.Rect, d2D1Brush.Brush, props.StrokeWidth, d2D1StrokeStyle.StrokeStyle);
            }
            else
            {
                m_D2Context.DrawRoundedRectangle(ref roundedRectangle, d2D1Brush.Brush, props.StrokeWidth, d2D1StrokeStyle.StrokeStyle);
            }
        }
    }

    public override void DrawFillShape(GraphicsDrawShapeProperties props)
    {
        D2D1Shape d2D1Shape = (D2D1Shape)props.Shape.GetResource();
        if (d2D1Shape == null)
        {
            return;
        }
        D2D1Brush fillBrush = ((props.FillBrush != null) ? ((D2D1Brush)props.FillBrush.GetResource()) : null);
        D2D1Brush strokeBrush = ((props.StrokeBrush != null) ? ((D2D1Brush)props.StrokeBrush.GetResource()) : null);
        D2D1StrokeStyle d2D1StrokeStyle = ((props.StrokeStyle != null) ? ((D2D1StrokeStyle)props.StrokeStyle.GetResource()) : null);
        RawRectangleF bounds = default(RawRectangleF);
        // Without a stroke, or with a zero-width one, these untransformed bounds are the box the
        // brushes are fitted to.
        bounds = d2D1Shape.Geometry.GetBounds();
        global::SharpDX.Direct2D1.Geometry geometry = d2D1Shape.Geometry;
        TransformedGeometry transformedGeometry = null;
        if (d2D1StrokeStyle != null && props.StrokeWidth > 0f)
        {
            // These are the bounds of the stroked outline, flattened with a tolerance of 1.
            RawRectangleF widenedBounds = d2D1Shape.Geometry.GetWidenedBounds(props.StrokeWidth, d2D1StrokeStyle.StrokeStyle, 1f);
            float width = bounds.Right - bounds.Left;
            float height = bounds.Bottom - bounds.Top;
            float widenedWidth = widenedBounds.Right - widenedBounds.Left;
            float widenedHeight = widenedBounds.Bottom - widenedBounds.Top;
            // For a shape 100 wide with a stroke of 10, the widened bounds run from -5 to 105, a
            // width of 110, so the ratio is 1.1.
            float widenRatioX = widenedWidth / width;
            float widenRatioY = widenedHeight / height;
            if (widenRatioX != 1f || widenRatioY != 1f)
            {
                D2D1Device d2D1Device = (D2D1Device)m_Device;
                RawMatrix3x2 transform = default(RawMatrix3x2);
                // The transform maps the widened box onto a box at the origin with the shape's
                // unstroked width and height. In the example x becomes (x + 5) / 1.1, so the shape
                // now runs from about 4.5 to 95.5 and its stroke stays within roughly 0 to 100.
                transform.M11 = 1f / widenRatioX;
                transform.M22 = 1f / widenRatioY;
                transform.M31 = 0f - widenedBounds.Left / widenRatioX;
                transform.M32 = 0f - widenedBounds.Top / widenRatioY;
                transformedGeometry = new TransformedGeometry(d2D1Device.Factory, d2D1Shape.Geometry, transform);
                if (transformedGeometry != null)
                {
                    geometry = transformedGeometry;
                    // Brushes are then fitted to the shrunken shape rather than to the original.
                    bounds = transformedGeometry.GetBounds();
                }
            }
        }
        if (fillBrush != null)
        {
            // The fill is painted first, so the stroke below lies on top of it.
            fillBrush.Resize(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
            m_D2Context.FillGeometry(geometry, fillBrush.Brush);
        }
        // A stroke needs all three: a positive width, a brush and a style.
        if (props.StrokeWidth > 0f && strokeBrush != null && d2D1StrokeStyle != null)
        {
            strokeBrush.Resize(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
            m_D2Context.DrawGeometry(geometry, strokeBrush.Brush, props.StrokeWidth, d2D1StrokeStyle.StrokeStyle);
        }
        if (transformedGeometry != null)
        {
            // The transformed geometry is created anew on each call and released here; the shape's
            // own geometry stays with the shape resource.
            transformedGeometry.Dispose();
        }
    }

    public override void FillRectangle(GraphicsRectangleProperties props)
    {
        D2D1Brush b = (D2D1Brush)props.Brush.GetResource();
        if (b == null)
        {
            return;
        }
        FillRectangleInternal(b, props);
    }

    /// <summary>
    /// Internal so callers that already hold a resolved brush can skip the lookup; zero radii give
    /// square corners.
    /// </summary>
    internal void FillRectangleInternal(D2D1Brush b, GraphicsRectangleProperties props)
    {
        RoundedRectangle roundedRectangle = default(RoundedRectangle);
        roundedRectangle.Rect.Top = props.Rectangle.Top;
        roundedRectangle.Rect.Left = props.Rectangle.Left;
        roundedRectangle.Rect.Right = props.Rectangle.Right;
        roundedRectangle.Rect.Bottom = props.Rectangle.Bottom;
        roundedRectangle.RadiusX = props.Radius.X;
        roundedRectangle.RadiusY = props.Radius.Y;
        // As in DrawRectangle, the brush box starts at the origin, not at the rectangle's corner.
        b.Resize(0f, 0f, props.Rectangle.Width, props.Rectangle.Height);
        m_D2Context.FillRoundedRectangle(ref roundedRectangle, b.Brush);
    }

    public override void DrawLine(GraphicsLineProperties props)
    {
        D2D1Brush d2D1Brush = (D2D1Brush)props.Brush.GetResource();
        if (d2D1Brush == null)
        {
            return;
        }
        D2D1StrokeStyle d2D1StrokeStyle = (D2D1StrokeStyle)props.StrokeStyle.GetResource();
        if (d2D1StrokeStyle != null)
        {
            RawVector2 point0 = new RawVector2(props.Point0.X, props.Point0.Y);
            RawVector2 point1 = new RawVector2(props.Point1.X, props.Point1.Y);
            // The brush is not resized here, so it keeps the transform left by its last use.
            m_D2Context.DrawLine(point0, point1, d2D1Brush.Brush, props.StrokeWidth, d2D1StrokeStyle.StrokeStyle);
        }
    }

    public override void DrawEllipse(GraphicsEllipseProperties props)
    {
        D2D1Brush d2D1Brush = (D2D1Brush)props.Brush.GetResource();
        if (d2D1Brush == null)
        {
            return;
        }
        D2D1StrokeStyle d2D1StrokeStyle = (D2D1StrokeStyle)props.StrokeStyle.GetResource();
        if (d2D1StrokeStyle != null)
        {
            Ellipse ellipse = default(Ellipse);
            ellipse.Point.X = props.Point.X;
            ellipse.Point.Y = props.Point.Y;
            ellipse.RadiusX = props.Radius.X;
            ellipse.RadiusY = props.Radius.Y;
            // The brush box runs from the origin to twice the center point. It matches the
            // ellipse's bounding box only when the radii equal the center coordinates, e.g. center
            // (50,30) with radii (50,30) gives 100 by 60.
            d2D1Brush.Resize(0f, 0f, props.Point.X * 2f, props.Point.Y * 2f);
            m_D2Context.DrawEllipse(ellipse, d2D1Brush.Brush, props.StrokeWidth, d2D1StrokeStyle.StrokeStyle);
        }
    }

    public override void FillEllipse(GraphicsEllipseProperties props)
    {
        D2D1Brush d2D1Brush = (D2D1Brush)props.Brush.GetResource();
        // Filling needs only a brush; unlike DrawEllipse, no stroke style is looked up.
        if (d2D1Brush != null)
        {
            Ellipse ellipse = default(Ellipse);
            ellipse.Point.X = props.Point.X;
            ellipse.Point.Y = props.Point.Y;
            ellipse.RadiusX = props.Radius.X;
            ellipse.RadiusY = props.Radius.Y;
            d2D1Brush.Resize(0f, 0f, props.Point.X * 2f, props.Point.Y * 2f);
            m_D2Context.FillEllipse(ellipse, d2D1Brush.Brush);
        }
    }

    public override void DrawBitmap(GraphicsBitmapProperties props)
    {
        // Source and destination are fractions: the source scales by the bitmap's size and the
        // destination by the render target's. For a 200-wide bitmap, Source.Right of 0.5 is 100.
        D2D1Bitmap d2D1Bitmap = (D2D1Bitmap)props.Bitmap;
        if (d2D1Bitmap != null)
        {
            RawRectangleF sourceRectangle = default(RawRectangleF);
            sourceRectangle.Top = props.Source.Top * d2D1Bitmap.Size.Height;
            sourceRectangle.Left = props.Source.Left * d2D1Bitmap.Size.Width;
            sourceRectangle.Bottom = props.Source.Bottom * d2D1Bitmap.Size.Height;
            sourceRectangle.Right = props.Source.Right * d2D1Bitmap.Size.Width;
            RawRectangleF destinationRectangle = default(RawRectangleF);
            destinationRectangle.Top = props.Destination.Top * m_RenderTarget.Size.Height;
            destinationRectangle.Left = props.Destination.Left * m_RenderTarget.Size.Width;
            destinationRectangle.Bottom = props.Destination.Bottom * m_RenderTarget.Size.Height;
            destinationRectangle.Right = props.Destination.Right * m_RenderTarget.Size.Width;
            m_D2Context.DrawBitmap(d2D1Bitmap.Bitmap, destinationRectangle, props.Opacity, m_InterpolationMode, sourceRectangle, null);
        }
    }

    public override void DrawEffect(GraphicsDrawEffectProperties props)
    {
        D2D1EffectSurface d2D1EffectSurface = (D2D1EffectSurface)props.Surface;
        if (d2D1EffectSurface != null)
        {
            GraphicsRectangleF rectangle = d2D1EffectSurface.GetRectangle();
            // The image is moved by minus its local bounds' top-left, so the content at (X,Y)
            // lands at the target's origin.
            RawVector2 point = new RawVector2(0f - rectangle.X, 0f - rectangle.Y);
            // SourceCopy replaces the destination pixels, alpha included, instead of blending over
            // them.
            m_D2Context.DrawImage(d2D1EffectSurface.Image, point, InterpolationMode.Linear, CompositeMode.SourceCopy);
        }
    }

    public GraphicsRectangleF GetRectangle(global::SharpDX.Direct2D1.Image i)
    {
        RawRectangleF r = m_D2Context.GetImageLocalBounds(i);
        // Direct2D bounds are left, top, right and bottom; this converts them to position and
        // size, so (10,20,110,70) becomes x 10, y 20, width 100, height 50.
        return new GraphicsRectangleF(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
    }
}
