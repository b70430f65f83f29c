/*
 * Turns a DirectWrite glyph run into a Direct2D geometry placed at the run's baseline origin. Both
 * text renderers use it for their glyph outlines.
 */
using SharpDX;
using D2D1 = SharpDX.Direct2D1;
using DW = SharpDX.DirectWrite;
using D3D11 = SharpDX.Direct3D11;
using GraphicsEngine;

namespace D2DEngine
{
    public class DWriteHelper
    {
        /// <summary>
        /// Builds a translation-only matrix. For example, (10, 20) moves every point 10 units right
        /// and 20 units down.
        /// </summary>
        public static Matrix3x2 CreateMatrix(float originX, float originY)
        {
            return new Matrix3x2
            {
                M11 = 1,
                M12 = 0,
                M21 = 0,
                M22 = 1,
                M31 = originX,
                M32 = originY
            };
        }

        /// <summary>
        /// The glyph outline is written into a path geometry with the baseline at (0, 0), then
        /// wrapped in a TransformedGeometry that moves it to the origin. An odd BidiLevel marks a
        /// right-to-left run. The method returns null only when a step produces null, and the
        /// caller owns the returned geometry.
        /// </summary>
        public static D2D1.TransformedGeometry? CreateGeometryFromGlyp(D2D1.Factory1? f, DW.GlyphRun? glyphRun, float originX, float originY)
        {
            D2D1.PathGeometry? g = null;
            g = new D2D1.PathGeometry(f);
            if (g != null)
            {
                try
                {
                    var sink = g.Open();
                    if (sink != null)
                    {
                        try
                        {
                            glyphRun.FontFace.GetGlyphRunOutline(glyphRun.FontSize, glyphRun.Indices, glyphRun.Advances, glyphRun.Offsets, glyphRun.IsSideways, (glyphRun.BidiLevel % 2 != 0), sink);
                            var m = CreateMatrix(originX, originY);
                            var t = new D2D1.TransformedGeometry(f, g, m);
                            if (t != null)
                                return t;
                        }
                        finally
                        {
                            // The sink is closed and disposed even when outline extraction throws.
                            sink.Close();
                            sink.Dispose();
                        }
                    }
                }
                finally
                {
                    // Disposing here releases only this wrapper's reference to the path geometry.
                    // The returned transformed geometry still uses it as its source.
                    g.Dispose();
                }
            }

            return null;
        }
    }
}
