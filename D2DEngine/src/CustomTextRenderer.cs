/*
 * Draws DirectWrite text layouts onto a Direct2D device context. Each glyph run is painted with
 * the brush attached to its text range as drawing effect. Runs without one use a black brush that
 * this renderer creates and owns.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace D2DEngine
{
    /// <summary>
    /// DirectWrite renderer that draws each glyph run with the brush given as its client drawing
    /// effect, and in black where a run has none.
    /// </summary>
    public class CustomTextRenderer : TextRendererBase
    {
        private SharpDX.Direct2D1.Factory1 m_Factory;
        private SharpDX.Direct2D1.DeviceContext m_Context;
        private SharpDX.Direct2D1.SolidColorBrush m_DefaultBrush;

        public CustomTextRenderer(SharpDX.Direct2D1.Factory1 factory, SharpDX.Direct2D1.DeviceContext context)
        {
            m_Factory = factory;
            m_Context = context;
            // Opaque black (RGBA 0, 0, 0, 1), made on the given context and released in Dispose.
            m_DefaultBrush = new SharpDX.Direct2D1.SolidColorBrush(context, new RawColor4(0f, 0f, 0f, 1f));
        }

        public override Result DrawGlyphRun(object clientDrawingContext, float baselineOriginX, float baselineOriginY, MeasuringMode measuringMode, GlyphRun glyphRun, GlyphRunDescription glyphRunDescription, ComObject clientDrawingEffect)
        {
            // A drawing effect that is not a Direct2D brush, or a missing one, falls back to the
            // default black brush.
            SharpDX.Direct2D1.Brush brush = clientDrawingEffect as SharpDX.Direct2D1.Brush ?? m_DefaultBrush;
            m_Context.DrawGlyphRun(new RawVector2(baselineOriginX, baselineOriginY), glyphRun, brush, measuringMode);
            return Result.Ok;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && m_DefaultBrush != null)
            {
                m_DefaultBrush.Dispose();
                m_DefaultBrush = null;
            }
            base.Dispose(disposing);
        }
    }
}
