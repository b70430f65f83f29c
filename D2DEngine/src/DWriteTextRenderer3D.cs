/*
 * Collects text as 3D vertices instead of drawing it. Each glyph run and each decoration geometry
 * is passed to D2DExtruder, and the resulting vertices are added to a single list. Callers read
 * Vertex after the text layout has drawn through this renderer. The list is never cleared here, so
 * drawing more text with the same renderer adds to the vertices already collected.
 */
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using D2D1 = SharpDX.Direct2D1;
using DW = SharpDX.DirectWrite;
using D3D11 = SharpDX.Direct3D11;
using GraphicsEngine;

namespace D2DEngine
{
    public class DWriteTextRenderer3D
          : DWriteTextRendererBase
    {
        private List<GraphicsEngine.GraphicsVertex> m_VertexList;

        /// <summary>
        /// Each read copies the list into a new array.
        /// </summary>
        public GraphicsVertex[] Vertex
        {
            get
            {
                return m_VertexList.ToArray();
            }
        }


        public DWriteTextRenderer3D(D2D1.Factory1 f,
                                                        DeviceContext ctx,
                                                        DWRITE_TEXT_DECORATION_FORMAT underline,
                                                        DWRITE_TEXT_DECORATION_FORMAT strikethrough) : base(f, ctx, underline, strikethrough)
        {
            m_VertexList = new List<GraphicsEngine.GraphicsVertex>();
        }

        protected override void DrawDecoration(DWRITE_TEXT_DECORATION_FORMAT fmt,
                                                    float baselineOriginX,
                                                    float baselineOriginY,
                                                    float offset,
                                                    float width,
                                                    float thickness)
        {
            // Decorations are extruded whatever brushes are set, unlike the 2D renderer, which
            // skips them when it has no fill brush.
            var g = CreateDecorationGeometry(baselineOriginX, baselineOriginY, offset, width, thickness);
            if (g != null)
            {
                try
                {
                    m_VertexList.AddRange(D2DExtruder.ExtrudeGeometry(m_Factory, g, 1));
                }
                finally
                {
                    g.Dispose();
                }
            }
        }

        protected override Result DrawGlyphRun(object clientDrawingContext,
                                                            float baselineOriginX,
                                                            float baselineOriginY,
                                                            D2D1.MeasuringMode measuringMode,
                                                            DW.GlyphRun glyphRun,
                                                            DW.GlyphRunDescription glyphRunDescription,
                                                            ComObject clientDrawingEffect)
        {
            // There is no stroke here, so the origin gets no half-stroke shift.
            var g = DWriteHelper.CreateGeometryFromGlyp(m_Factory, glyphRun, baselineOriginX, baselineOriginY);
            if (g != null)
            {
                try
                {
                    m_VertexList.AddRange(D2DExtruder.ExtrudeGeometry(m_Factory, g, 1));
                }
                finally
                {
                    g.Dispose();
                }
            }
            return Result.Ok;
        }
    }
}
