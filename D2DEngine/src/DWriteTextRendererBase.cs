/*
 * Implements DirectWrite's TextRenderer and PixelSnapping callbacks by sending each explicit
 * interface method to a protected virtual twin, so a derived renderer changes behaviour by
 * overriding the virtual alone. During a layout draw, glyph runs go to DrawGlyphRun, while
 * underline and strikethrough callbacks check the stored decoration format and then call
 * DrawDecoration with DirectWrite's metrics. The base versions of DrawGlyphRun, DrawDecoration and
 * DrawInlineObject draw nothing and report success. The factory and device context are shared with
 * derived classes, which draw on the context and may use CreateDecorationGeometry. SetLayout has
 * to run on each layout before it is drawn.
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
    /// <summary>
    /// Forwards DirectWrite's callbacks to overridable methods so derived renderers only replace
    /// the drawing steps, and builds rectangle geometry for decorations.
    /// </summary>
    public class DWriteTextRendererBase : CallbackBase, TextRenderer, PixelSnapping
    {
        public IDisposable? Shadow { get; set; }

        /// <summary>
        /// Derived renderers and CreateDecorationGeometry build all of their path, rectangle and
        /// transformed geometry from this factory.
        /// </summary>
        protected SharpDX.Direct2D1.Factory1? m_Factory;
        /// <summary>
        /// Supplies the transform and DPI used for pixel snapping, and is the target that derived
        /// renderers draw on.
        /// </summary>
        protected SharpDX.Direct2D1.DeviceContext? m_Context;
        /// <summary>
        /// Read in two places: SetLayout checks enabled, and DrawUnderline checks location and then
        /// passes the whole format on, so DrawDecoration can take brushes, style and thickness from
        /// it.
        /// </summary>
        protected DWRITE_TEXT_DECORATION_FORMAT m_Underline;
        /// <summary>
        /// Used the same way as m_Underline, but by SetLayout and DrawStrikethrough.
        /// </summary>
        protected DWRITE_TEXT_DECORATION_FORMAT m_Strikethough;

        /// <summary>
        /// Only stores the arguments and creates nothing, so a null factory or context fails later,
        /// at the first geometry, transform or DPI call that uses it.
        /// </summary>
        public DWriteTextRendererBase(SharpDX.Direct2D1.Factory1 f,
                                                        DeviceContext ctx,
                                                        DWRITE_TEXT_DECORATION_FORMAT underline,
                                                        DWRITE_TEXT_DECORATION_FORMAT strikethrough)
        {
            m_Factory = f;
            m_Context = ctx;
            m_Underline = underline;
            m_Strikethough = strikethrough;
        }

        /// <summary>
        /// Must be called on a layout before it is drawn, or DirectWrite never reports any
        /// underline or strikethrough; the range from 0 with int.MaxValue covers all of the text.
        /// </summary>
        public void SetLayout(TextLayout l)
        {
            TextRange r = new TextRange();
            r.StartPosition = 0;
            r.Length = int.MaxValue;
            // A disabled format clears nothing, so underline or strikethrough already set on the
            // layout by other code stays in place.
            if (m_Underline.enabled)
                l.SetUnderline(true, r);
            if (m_Strikethough.enabled)
                l.SetStrikethrough(true, r);
        }

        /// <summary>
        /// Returning false lets DirectWrite snap glyph positions to whole pixels; an override can
        /// return true to keep fractional positions.
        /// </summary>
        protected virtual bool IsPixelSnappingDisabled(object? clientDrawingContext)
        {
            return false;
        }

        /// <summary>
        /// Each explicit interface method only forwards to its protected virtual, so overriding the
        /// virtual is enough to change what DirectWrite receives.
        /// </summary>
        bool PixelSnapping.IsPixelSnappingDisabled(object? clientDrawingContext)
        {
            return IsPixelSnappingDisabled(clientDrawingContext);
        }

        protected virtual RawMatrix3x2 GetCurrentTransform(Object? clientDrawingContext)
        {
            // Snapping uses whatever transform is set on the context at draw time, so any scale or
            // offset applied before drawing is taken into account.
            return m_Context.Transform;
        }

        RawMatrix3x2 PixelSnapping.GetCurrentTransform(object? clientDrawingContext)
        {
            return GetCurrentTransform(clientDrawingContext);
        }

        /// <summary>
        /// Uses only the horizontal DPI; 96 DPI is one DIP per pixel, so 144 DPI gives 1.5.
        /// </summary>
        protected virtual float GetPixelsPerDip(Object? clientDrawingContext)
        {
            float x = 0;
            float y = 0;
            // The vertical DPI is read but only the horizontal value feeds the result.
            var sz = m_Context.DotsPerInch;
            x = sz.Width;
            y = sz.Height;


            return x / 96.0f;
        }

        float PixelSnapping.GetPixelsPerDip(object? clientDrawingContext)
        {
            return GetPixelsPerDip(clientDrawingContext);
        }

        /// <summary>
        /// The base draws no glyphs and returns Ok, so DirectWrite goes on to the remaining runs
        /// and decorations.
        /// </summary>
        protected virtual Result DrawGlyphRun(object? clientDrawingContext,
                                                            float baselineOriginX,
                                                            float baselineOriginY,
                                                            D2D1.MeasuringMode measuringMode,
                                                            DW.GlyphRun glyphRun,
                                                            DW.GlyphRunDescription? glyphRunDescription,
                                                            ComObject clientDrawingEffect)
        {
            return Result.Ok;
        }


        Result TextRenderer.DrawGlyphRun(object? clientDrawingContext,
                                                            float baselineOriginX,
                                                            float baselineOriginY,
                                                            D2D1.MeasuringMode measuringMode,
                                                            DW.GlyphRun glyphRun,
                                                            DW.GlyphRunDescription? glyphRunDescription,
                                                            ComObject clientDrawingEffect)
        {
            return DrawGlyphRun(clientDrawingContext, baselineOriginX, baselineOriginY, measuringMode, glyphRun,
                                        glyphRunDescription, clientDrawingEffect);
        }

        /// <summary>
        /// DirectWrite supplies the offset from the baseline, the width and the thickness, and the
        /// thickness becomes the rectangle's height; the format passed along supplies only paint
        /// and line style.
        /// </summary>
        protected virtual Result DrawUnderline(object? clientDrawingContext,
                                                                float baselineOriginX,
                                                                float baselineOriginY,
                                                                ref DW.Underline underline,
                                                                ComObject? clientDrawingEffect)
        {
            // Only drawn when the location is Below; any other location drops the underline here.
            if (m_Underline.location == GraphicsTextDecorationLocation.Underline)
                DrawDecoration(m_Underline, baselineOriginX, baselineOriginY, underline.Offset, underline.Width, underline.Thickness);

            // Returns Ok even when the underline is skipped, so a skipped decoration never stops
            // the layout draw.
            return Result.Ok;
        }

        Result TextRenderer.DrawUnderline(object? clientDrawingContext,
                                                                float baselineOriginX,
                                                                float baselineOriginY,
                                                                ref DW.Underline underline,
                                                                ComObject? clientDrawingEffect)
        {
            return DrawUnderline(clientDrawingContext,
                                    baselineOriginX,
                                    baselineOriginY,
                                    ref underline,
                                    clientDrawingEffect);
        }

        /// <summary>
        /// DirectWrite's strikethrough offset is normally negative, so the rectangle built from it
        /// sits above the baseline.
        /// </summary>
        protected virtual Result DrawStrikethrough(object? clientDrawingContext,
                                                                            float baselineOriginX,
                                                                            float baselineOriginY,
                                                                            ref DW.Strikethrough strikethrough,
                                                                            ComObject? clientDrawingEffect)
        {
            // Only drawn when the location is Over; any other location drops the strikethrough
            // here.
            if (m_Strikethough.location == GraphicsTextDecorationLocation.Strikethrough)
                DrawDecoration(m_Strikethough, baselineOriginX, baselineOriginY, strikethrough.Offset, strikethrough.Width, strikethrough.Thickness);
            return Result.Ok;
        }

        Result TextRenderer.DrawStrikethrough(object? clientDrawingContext,
                                                                            float baselineOriginX,
                                                                            float baselineOriginY,
                                                                            ref DW.Strikethrough strikethrough,
                                                                            ComObject? clientDrawingEffect)
        {
            return DrawStrikethrough(clientDrawingContext,
                                        baselineOriginX,
                                        baselineOriginY,
                                        ref strikethrough,
                                        clientDrawingEffect);
        }

        /// <summary>
        /// Inline objects embedded in the layout are not drawn unless a derived class overrides
        /// this method.
        /// </summary>
        protected virtual Result DrawInlineObject(object? clientDrawingContext,
                                                                float originX,
                                                                float originY,
                                                                DW.InlineObject inlineObject,
                                                                bool isSideways,
                                                                bool isRightToLeft,
                                                                ComObject? clientDrawingEffect)
        {
            return Result.Ok;
        }

        Result TextRenderer.DrawInlineObject(object? clientDrawingContext,
                                                                float originX,
                                                                float originY,
                                                                DW.InlineObject inlineObject,
                                                                bool isSideways,
                                                                bool isRightToLeft,
                                                                ComObject? clientDrawingEffect)
        {
            return DrawInlineObject(clientDrawingContext,
                                        originX,
                                        originY,
                                        inlineObject,
                                        isSideways,
                                        isRightToLeft,
                                        clientDrawingEffect);
        }

        /// <summary>
        /// Empty in the base, so the location checks in DrawUnderline and DrawStrikethrough still
        /// run, but nothing appears unless a derived class draws here.
        /// </summary>
        protected virtual void DrawDecoration(DWRITE_TEXT_DECORATION_FORMAT fmt,
                                                    float baselineOriginX,
                                                    float baselineOriginY,
                                                    float offset,
                                                    float width,
                                                    float thickness)
        {
        }
        /// <summary>
        /// Builds a rectangle of the given width and thickness starting offset below the baseline,
        /// moved to the baseline origin; the caller disposes the result.
        /// </summary>
        protected D2D1.TransformedGeometry CreateDecorationGeometry(float baselineOriginX,
                                                       float baselineOriginY,
                                                       float offset,
                                                       float width,
                                                       float thickness)
        {
            // Example: offset 2, width 50 and thickness 1.5 give the rectangle (0,2)-(50,3.5);
            // with origin (10,20) it ends up at (10,22)-(60,23.5).
            var rect = new RawRectangleF();
            rect.Left = 0;
            rect.Top = offset;
            rect.Right = width;
            rect.Bottom = offset + thickness;
            // The source rectangle can be released here because the transformed geometry keeps its
            // own reference to it.
            using (var p = new RectangleGeometry(m_Factory, rect))
            {
                var m = DWriteHelper.CreateMatrix(baselineOriginX, baselineOriginY);
                // The returned geometry is new on every call and belongs to the caller, who must
                // dispose it after filling or stroking.
                var t = new D2D1.TransformedGeometry(m_Factory, p, m);
                return t;
            }
        }
    }
}
