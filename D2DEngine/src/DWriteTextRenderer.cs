/*
 * Draws DirectWrite text into a Direct2D device context. Each glyph run and each underline or
 * strikethrough becomes a geometry, which is filled with the fill brush and then outlined with the
 * draw brush. Before each use, a brush is resized to the shape's bounds, so gradients and bitmaps
 * stretch over each glyph or decoration separately. Between BeginTest and EndTest nothing is
 * drawn. Instead every shape's bounds are merged into one rectangle, and EndTest turns that
 * rectangle into a whole-pixel size.
 */
using System;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;
using D2D1 = SharpDX.Direct2D1;
using DW = SharpDX.DirectWrite;
using D3D11 = SharpDX.Direct3D11;
using GraphicsEngine;

namespace D2DEngine
{
    public class DWriteTextRenderer
          : DWriteTextRendererBase
    {
        private D2D1Brush? m_DrawBrush = null;
        private D2D1Brush? m_FillBrush = null;
        private float      m_StrokeWidth = 0.0f;
        private D2D1StrokeStyle? m_StrokeStyle = null;
        /// <summary>
        /// A sentinel start value for the minimum edges, so the first real bounds always replace
        /// Left and Top.
        /// </summary>
        private const float NO_VALUE = 65536.0f;


        // IsTest

        private bool        m_TestOnly = false;
        private RawRectangleF m_TestDimensions;

        // Methods
        public void BeginTest()
        {
            // Starts measuring. Right and Bottom start at zero from the new rectangle, and Left
            // and Top start at NO_VALUE, so each edge only moves outward as shapes are seen.
            m_TestOnly = true;
            m_TestDimensions = new RawRectangleF();
            m_TestDimensions.Left = NO_VALUE;
            m_TestDimensions.Top = NO_VALUE;
        }
        /// <summary>
        /// With textAreaOnly, the size is the merged rectangle's width and height. Otherwise it is
        /// the extent from the origin to Right and Bottom. Negative results become zero, for
        /// example when nothing was measured and Right minus Left is 0 - 65536. The stroke width is
        /// added once, the value is truncated, and 1 is added. For example, Left 10.2, Right 120.6
        /// and stroke 2 give 110.4 + 2 = 112.4, then 112, then 113.
        /// </summary>
        public GraphicsVector2 EndTest(bool textAreaOnly)
        {
            m_TestOnly = false;
            GraphicsVector2 sz = new GraphicsVector2();

            if (textAreaOnly)
            {
                sz.X = m_TestDimensions.Right - m_TestDimensions.Left;
                sz.Y = m_TestDimensions.Bottom - m_TestDimensions.Top;
            }
            else
            {
                sz.X = m_TestDimensions.Right;
                sz.Y = m_TestDimensions.Bottom;
            }
            if (sz.X < 0)
                sz.X = 0;
            if (sz.Y < 0)
                sz.Y = 0;
            if (m_StrokeWidth > 0)
            {
                sz.X += m_StrokeWidth;
                sz.Y += m_StrokeWidth;
            }
            sz.X = (float)Math.Truncate(sz.X);
            sz.Y = (float)Math.Truncate(sz.Y);
            sz.X += 1;
            sz.Y += 1;
            return sz;
        }

        private void UpdateDimensions(TransformedGeometry? t)
        {
            var bounds = new RawRectangleF();
            bounds = t.GetBounds();
            // Bounds with Left greater than Right are ignored, because Direct2D reports empty
            // geometry that way.
            if (bounds.Left <= bounds.Right)
            {
                if (bounds.Left < m_TestDimensions.Left)
                    m_TestDimensions.Left = bounds.Left;
                if (bounds.Right > m_TestDimensions.Right)
                    m_TestDimensions.Right = bounds.Right;
                if (bounds.Top < m_TestDimensions.Top)
                    m_TestDimensions.Top = bounds.Top;
                if (bounds.Bottom > m_TestDimensions.Bottom)
                    m_TestDimensions.Bottom = bounds.Bottom;
            }
        }

        public DWriteTextRenderer(D2D1.Factory1 factory,
                                    DeviceContext context,
                                    D2D1Brush? drawBrush,
                                    D2D1Brush? fillBrush,
                                    float strokeWidth,
                                    D2D1StrokeStyle? strokeStyle,
                                    DWRITE_TEXT_DECORATION_FORMAT underline,
                                    DWRITE_TEXT_DECORATION_FORMAT strikethrough)
                                    : base(factory, context, underline, strikethrough)
        {
            m_DrawBrush = drawBrush;
            m_FillBrush = fillBrush;
            m_StrokeWidth = strokeWidth;
            m_StrokeStyle = strokeStyle;
        }
        /// <summary>
        /// Stretches the brush over the shape's bounds. A shape with zero width or height leaves
        /// the brush at its previous size.
        /// </summary>
        private void ConfigureBrush(D2D1.TransformedGeometry g, D2D1Brush b)
        {
            var bounds = g.GetBounds();
            var w = bounds.Right - bounds.Left;
            var h = bounds.Bottom - bounds.Top;
            if (w > 0 && h > 0)
                b.Resize(bounds.Left, bounds.Top, w, h);
        }

        protected override Result DrawGlyphRun(object clientDrawingContext,
                                                            float baselineOriginX,
                                                            float baselineOriginY,
                                                            D2D1.MeasuringMode measuringMode,
                                                            DW.GlyphRun glyphRun,
                                                            DW.GlyphRunDescription glyphRunDescription,
                                                            ComObject clientDrawingEffect)
        {
            // Moving the origin by half the stroke width keeps the outer half of the outline at
            // non-negative coordinates. This matches EndTest adding the full stroke width.
            if (m_StrokeWidth > 0)
            {
                baselineOriginX += m_StrokeWidth / 2;
                baselineOriginY += m_StrokeWidth / 2;
            }
            var g = DWriteHelper.CreateGeometryFromGlyp(m_Factory, glyphRun, baselineOriginX, baselineOriginY);
            if (g != null)
            {
                try
                {
                    // If we're just testing, update the dimensions now and
                    // return immediately.

                    if (m_TestOnly)
                    {
                        UpdateDimensions(g);
                        return Result.Ok;
                    }

                    // The fill comes first so the outline draws over it.
                    if (m_FillBrush != null)
                    {
                        ConfigureBrush(g, m_FillBrush);
                        m_Context.FillGeometry(g, m_FillBrush.Brush);
                    }
                    // The outline is drawn only when a positive stroke width and a draw brush are
                    // both present.
                    if ((m_StrokeWidth > 0) && m_DrawBrush != null)
                    {
                        ConfigureBrush(g, m_DrawBrush);
                        m_Context.DrawGeometry(g, m_DrawBrush.Brush, m_StrokeWidth, m_StrokeStyle?.StrokeStyle);
                    }
                }
                finally
                {
                    g.Dispose();
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Each decoration setting falls back to the renderer's own value. With no outline brush,
        /// both the draw brush and the renderer's stroke style are used, and the format's own style
        /// is dropped. A thickness of zero falls back to the renderer's stroke width.
        /// </summary>
        protected override void DrawDecoration(DWRITE_TEXT_DECORATION_FORMAT fmt, float baselineOriginX, float baselineOriginY,
                                                    float offset,
                                                    float width,
                                                    float thickness)
        {
            var fill = fmt.fill;
            var outline = fmt.stroke;
            var style = fmt.style;
            var strokeWidth = fmt.thickness;

            if (outline == null)
            {
                outline = m_DrawBrush;
                style = m_StrokeStyle;
            }
            if (fill == null)
                fill = m_FillBrush;
            if (strokeWidth == 0)
                strokeWidth = m_StrokeWidth;
            // With no fill brush from either source, the decoration is skipped entirely, so it
            // also adds nothing to the measured size.
            if (fill != null)
            {
                // The base class builds the rectangle from offset, width and thickness. This
                // thickness sizes the bar and is separate from strokeWidth, which sizes its
                // outline.
                var g = CreateDecorationGeometry(baselineOriginX, baselineOriginY, offset, width, thickness);
                try
                {
                    // If we're just testing, update the dimensions now and
                    // return immediately.

                    if (m_TestOnly)
                    {
                        UpdateDimensions(g);
                        return;
                    }

                    if (fill != null)
                    {
                        ConfigureBrush(g, fill);
                        m_Context.FillGeometry(g, fill.Brush);
                    }
                    if ((strokeWidth > 0) && outline != null)
                    {
                        ConfigureBrush(g, outline);
                        // The outline uses strokeWidth as resolved above, and style only when the
                        // format supplied its own outline brush.
                        m_Context.DrawGeometry(g, outline.Brush, strokeWidth, style?.StrokeStyle);
                    }
                }
                finally
                {
                    g.Dispose();
                }
            }
        }
    }
}
