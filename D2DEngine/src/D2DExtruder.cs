/*
 * Turns a Direct2D geometry into a 3D vertex list for a slab. ExtrudeGeometry flattens curves to
 * lines, outlines the result and snaps it to a 1/16 grid, then feeds two Direct2D passes into one
 * ExtrudingSink. The tessellation pass delivers triangles that become front faces at z 0 and back
 * faces at z 2. A line simplification of the outline delivers figures that become the side walls
 * joining those faces. PointSnappingSink sits between a Direct2D simplify call and a path sink to
 * round each point. All output accumulates in the sink's list, caps first and then walls, and is
 * copied out as an array.
 */
using GraphicsEngine;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;

namespace D2DEngine
{
    public class D2DExtruder
    {
        /// <summary>
        /// Rounds both coordinates to the 1/16 grid through SnapCoordinate; the GraphicsVector2
        /// overload below does the same for the engine's vector type.
        /// </summary>
        public static RawVector2 SnapPoint(RawVector2 pt)
        {
            return new RawVector2 {
                X = SnapCoordinate(pt.X),
                Y = SnapCoordinate(pt.Y)
            };
        }

        public static GraphicsVector2 SnapPoint(GraphicsVector2 pt)
        {
            return new GraphicsVector2 {
                X = SnapCoordinate(pt.X),
                Y = SnapCoordinate(pt.Y)
            };
        }

        /// <summary>
        /// Rounds to the nearest multiple of 1/16 by scaling, adding one half and flooring. For
        /// example, 1.03 gives floor(16.98) = 16, so 1.0, and 1.04 gives floor(17.14) = 17, so
        /// 1.0625. Exact halves round upward, so -0.03125 (16x = -0.5) becomes 0.
        /// </summary>
        public static float SnapCoordinate(float x)
        {
            return (float)(Math.Floor(16f * x + 0.5f) / 16.0);
        }

        /// <summary>
        /// Returns a new array of vertices, three per triangle, each with a position and a normal.
        /// Tessellation runs on the snapped outline so that cap corners land on the 1/16 grid.
        /// Walls are read from the unsnapped outline, and EndFigure snaps each wall vertex after
        /// computing its normal, so both passes end on the same grid.
        /// </summary>
        public static GraphicsVertex[]? ExtrudeGeometry(Factory1 pFactory, SharpDX.Direct2D1.Geometry pGeometry, float height)
        {
            // A tolerance of 1 lets curves be replaced by lines that deviate from them by up to
            // one unit.
            var flatGeometry = Flatten(pFactory, pGeometry, 1);
            // Outline rewrites the figures so they no longer overlap or cross themselves, giving
            // one boundary per region for both the tessellation and the walls.
            var outlineGeometry = Outline(pFactory, flatGeometry);
            var snappedGeometry = Snap(pFactory, outlineGeometry);
            var extrudingSink = new ExtrudingSink(height);
            // A null transform means identity; each batch of triangles arrives at the sink's
            // TessellationSink.AddTriangles, which builds the front and back caps.
            snappedGeometry.Tessellate(null, 0.25f, extrudingSink);
            // The same sink, used here as a SimplifiedGeometrySink: each outline figure comes
            // through BeginFigure, AddLines and EndFigure, producing the side walls.
            outlineGeometry.Simplify(GeometrySimplificationOption.Lines, 0.25f, extrudingSink);
            // The three intermediate path geometries are owned here and released once both passes
            // are done; the sink keeps only vertex data.
            flatGeometry.Dispose();
            outlineGeometry.Dispose();
            snappedGeometry.Dispose();
            return extrudingSink.Vertices;
        }

        /// <summary>
        /// Copies a geometry into a new PathGeometry with every curve replaced by line segments
        /// within flatteningTolerance. The caller owns the returned geometry and must dispose it;
        /// Snap and Outline follow the same pattern.
        /// </summary>
        public static Geometry Flatten(Factory1 factory, Geometry pGeometry, float flatteningTolerance)
        {
            var pathGeometry = new PathGeometry(factory);
            var geometrySink = pathGeometry.Open();
            try
            {
                pGeometry.Simplify(GeometrySimplificationOption.Lines, flatteningTolerance, geometrySink);
            }
            finally
            {
                // Closing in finally finalizes the path even when Simplify throws, so the sink is
                // not left open; the exception still propagates.
                geometrySink.Close();
                geometrySink.Dispose();
            }

            return pathGeometry;
        }

        /// <summary>
        /// Works like Flatten, but routes the line segments through a PointSnappingSink so every
        /// point stored in the new path sits on the 1/16 grid.
        /// </summary>
        public static Geometry Snap(Factory1 factory, Geometry pGeometry)
        {
            var pathGeometry = new PathGeometry(factory);
            var geometrySink = pathGeometry.Open();
            try
            {
                // The wrapper itself is not disposed here; the inner sink is closed and disposed
                // directly in finally.
                var pSink = new PointSnappingSink(geometrySink);
                pGeometry.Simplify(GeometrySimplificationOption.Lines, 0.25f, pSink);
            }
            finally
            {
                geometrySink.Close();
                geometrySink.Dispose();
            }

            return pathGeometry;
        }

        public static Geometry Outline(Factory1 factory, Geometry pGeometry)
        {
            var pathGeometry = new PathGeometry(factory);
            var geometrySink = pathGeometry.Open();
            try
            {
                pGeometry.Outline(null, 0.25f, geometrySink);
            }
            finally
            {
                geometrySink.Close();
                geometrySink.Dispose();
            }

            return pathGeometry;
        }

        /// <summary>
        /// Decorator over another SimplifiedGeometrySink. Fill mode, segment flags, figure ends and
        /// Close pass through unchanged, while start points and line points are snapped first. Each
        /// explicit interface member forwards to its public counterpart.
        /// </summary>
        private class PointSnappingSink : SimplifiedGeometrySink
        {
            private SimplifiedGeometrySink m_pSink;

            public IDisposable Shadow { get; set; }

            public PointSnappingSink(SimplifiedGeometrySink pSink)
            {
                m_pSink = pSink;
            }

            public void SetFillMode(FillMode fillMode)
            {
                m_pSink.SetFillMode(fillMode);
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.SetFillMode(FillMode fillMode)
            {
                SetFillMode(fillMode);
            }

            public void SetSegmentFlags(PathSegment vertexFlags)
            {
                m_pSink.SetSegmentFlags(vertexFlags);
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.SetSegmentFlags(PathSegment vertexFlags)
            {
                SetSegmentFlags(vertexFlags);
            }

            public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
            {
                var snappedStartPoint = D2DExtruder.SnapPoint(startPoint);
                m_pSink.BeginFigure(snappedStartPoint, figureBegin);
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
            {
                BeginFigure(startPoint, figureBegin);
            }

            /// <summary>
            /// Snaps each point and forwards it in its own one-element AddLines call, so the inner
            /// sink receives the same points in the same order.
            /// </summary>
            public void AddLines(RawVector2[] points, uint pointsCount)
            {
                checked
                {
                    var lastIndex = (uint)(pointsCount - 1L);
                    for (var i = default(uint); i <= lastIndex; i++)
                    {
                        var snappedPoints = new[] {
                        D2DExtruder.SnapPoint(points[(int)i])
                    };
                        m_pSink.AddLines(snappedPoints);
                    }
                }
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.AddLines(RawVector2[] points)
            {
                AddLines(points, (uint)points.Length);
            }

            /// <summary>
            /// Bezier segments are dropped; Snap feeds this sink only from a Simplify call with the
            /// Lines option, which emits no curves.
            /// </summary>
            public void AddBeziers(BezierSegment[] beziers, uint beziersCount)
            {
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.AddBeziers(BezierSegment[] beziers)
            {
                AddBeziers(beziers, (uint)beziers.Length);
            }

            public void EndFigure(FigureEnd figureEnd)
            {
                m_pSink.EndFigure(figureEnd);
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.EndFigure(FigureEnd figureEnd)
            {
                EndFigure(figureEnd);
            }

            public void Close()
            {
                m_pSink.Close();
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.Close()
            {
                Close();
            }

            /// <summary>
            /// Disposing the wrapper also disposes the wrapped sink.
            /// </summary>
            public void Dispose()
            {
                m_pSink.Dispose();
            }
        }

        /// <summary>
        /// Collects both caps and walls into one vertex list. Direct2D reaches it through the
        /// interface members: TessellationSink.AddTriangles for the caps, and BeginFigure, AddLines
        /// and EndFigure for each outline figure. m_FigureVertices holds only the current figure
        /// and is reset by BeginFigure, while m_Vertices grows across all calls.
        /// </summary>
        private class ExtrudingSink : CallbackBase, SimplifiedGeometrySink, TessellationSink
        {
            private List<Vertex2D> m_FigureVertices;

            private float m_Height;

            private RawVector2 m_LastPoint;

            private RawVector2 m_StartPoint;

            private List<GraphicsVertex> m_Vertices;
            /// <summary>
            /// Front faces lie at z 0 and back faces at z 2; the walls span between them.
            /// </summary>
            private float m_FrontZ;
            private float m_BackZ;

            /// <summary>
            /// ToArray returns a fresh copy on each read, so later sink calls do not change an
            /// array that has already been returned.
            /// </summary>
            public GraphicsVertex[] Vertices
            {
                get
                {
                    return m_Vertices.ToArray();
                }
            }

            public new IDisposable Shadow { get; set; }

            public ExtrudingSink(float height)
            {
                m_FigureVertices = new List<Vertex2D>();
                m_Vertices = new List<GraphicsVertex>();
                m_FrontZ = 0f;
                m_BackZ = 2f;
                m_Height = height;
            }

            /// <summary>
            /// Scales a vector to unit length; for example, (3,4) has length 5 and becomes
            /// (0.6,0.8).
            /// </summary>
            private GraphicsVector2 Normalize(GraphicsVector2 pt)
            {
                var length = Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y);
                pt.X = (float)(pt.X / length);
                pt.Y = (float)(pt.Y / length);
                return pt;
            }

            /// <summary>
            /// Returns the normal of the edge from vertex i to the next vertex, wrapping the last
            /// vertex back to index 0. It turns the edge direction (dx,dy) into (dy,-dx), so the
            /// edge (0,0)-&gt;(1,0) gives (0,-1).
            /// </summary>
            private GraphicsVector2 GetNormal(uint i)
            {
                GraphicsVector2 pt, nextPt, normal;
                checked
                {
                    var index = (int)((i + 1L) % m_FigureVertices.Count);
                    pt = m_FigureVertices[(int)i].pt;
                    nextPt = m_FigureVertices[index].pt;
                    normal = new GraphicsVector2(nextPt.Y - pt.Y, pt.X - nextPt.X);
                }

                return Normalize(normal);
            }

            /// <summary>
            /// Fill mode and segment flags are ignored; the walls depend only on the points.
            /// </summary>
            public void SetFillMode(FillMode fillMode)
            {
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.SetFillMode(FillMode fillMode)
            {
                SetFillMode(fillMode);
            }

            public void SetSegmentFlags(PathSegment vertexFlags)
            {
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.SetSegmentFlags(PathSegment vertexFlags)
            {
                SetSegmentFlags(vertexFlags);
            }

            /// <summary>
            /// Starts a new figure by discarding the previous figure's points, which EndFigure has
            /// already turned into walls.
            /// </summary>
            public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
            {
                m_FigureVertices.Clear();
                m_FigureVertices.Add(new Vertex2D {
                    pt = new GraphicsVector2(startPoint.X, startPoint.Y)
                });
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
            {
                BeginFigure(startPoint, figureBegin);
            }

            /// <summary>
            /// Appends each point unless it exactly equals the last stored point, so repeated
            /// points do not create zero-length edges.
            /// </summary>
            public void AddLines(RawVector2[] points, uint pointsCount)
            {
                checked
                {
                    var lastIndex = (uint)(pointsCount - 1L);
                    for (var i = default(uint); i <= lastIndex; i++)
                    {
                        var item = new Vertex2D {
                            pt = new GraphicsVector2(points[(int)i].X, points[(int)i].Y)
                        };
                        // Reached only when no figure start was recorded; the first point is then
                        // stored without comparison.
                        if (m_FigureVertices.Count == 0)
                        {
                            m_FigureVertices.Add(item);
                            continue;
                        }

                        var pt = m_FigureVertices[m_FigureVertices.Count - 1].pt;
                        if (item.pt.X != pt.X || item.pt.Y != pt.Y)
                        {
                            m_FigureVertices.Add(item);
                        }
                    }
                }
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.AddLines(RawVector2[] points)
            {
                AddLines(points, (uint)points.Length);
            }

            public void AddBeziers(BezierSegment[] beziers, uint beziersCount)
            {
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.AddBeziers(BezierSegment[] beziers)
            {
                AddBeziers(beziers, (uint)beziers.Length);
            }

            /// <summary>
            /// Builds the side walls of one closed figure in three passes: edge normals with
            /// snapping, then per-vertex normals on each side of every corner, then two triangles
            /// per edge.
            /// </summary>
            public void EndFigure(FigureEnd figureEnd)
            {
                checked
                {
                    var firstPt = m_FigureVertices[0].pt;
                    var lastPt = m_FigureVertices[m_FigureVertices.Count - 1].pt;
                    // A closed figure may repeat its start point at the end; dropping that point
                    // keeps the ring free of a duplicate and of a zero-length closing edge.
                    if (firstPt.X == lastPt.X && firstPt.Y == lastPt.Y)
                    {
                        m_FigureVertices.RemoveAt(m_FigureVertices.Count - 1);
                    }

                    // A single point has no edge, so no wall is produced.
                    if (m_FigureVertices.Count <= 1)
                    {
                        return;
                    }

                    var lastIndex = (uint)(m_FigureVertices.Count - 1);
                    // Normals are computed from the points as received, before snapping. Only the
                    // closing edge reads vertex 0, which was already snapped in the first step.
                    for (var i = default(uint); i <= lastIndex; i++)
                    {
                        var item = m_FigureVertices[(int)i];
                        item.norm = GetNormal(i);
                        item.pt = D2DExtruder.SnapPoint(item.pt);
                        m_FigureVertices[(int)i] = item;
                    }

                    for (var i = default(uint); i <= lastIndex; i++)
                    {
                        // index is the previous vertex, wrapping 0 to the last; adding Count
                        // before the modulo keeps the value from going negative.
                        var index = (int)((i + m_FigureVertices.Count - 1L) % m_FigureVertices.Count);
                        var incomingNorm = m_FigureVertices[index].norm;
                        var outgoingNorm = m_FigureVertices[(int)i].norm;
                        // A dot product above 0.5 means the two edges turn by less than 60
                        // degrees, so the corner is shaded smooth with the averaged normal on both
                        // sides. Otherwise it stays a crease, and each side keeps its own edge
                        // normal. A square corner gives a dot product of 0 and a crease; a
                        // 30-degree turn gives about 0.87 and a smooth join.
                        if (incomingNorm.X * outgoingNorm.X + incomingNorm.Y * outgoingNorm.Y > 0.5f)
                        {
                            var normSum = m_FigureVertices[(int)i].norm + m_FigureVertices[index].norm;
                            var item = m_FigureVertices[(int)i];
                            item.interpNorm1 = Normalize(normSum);
                            item.interpNorm2 = Normalize(normSum);
                            m_FigureVertices[(int)i] = item;
                        }
                        else
                        {
                            var item = m_FigureVertices[(int)i];
                            item.interpNorm1 = m_FigureVertices[index].norm;
                            item.interpNorm2 = m_FigureVertices[(int)i].norm;
                            m_FigureVertices[(int)i] = item;
                        }
                    }

                    // Each edge becomes a quad split into two triangles: (start front, start back,
                    // end back) and (end back, end front, start front). The start side uses
                    // interpNorm2 of vertex i and the end side uses interpNorm1 of the next
                    // vertex, so a crease keeps each wall's own normal. All wall normals have a z
                    // component of 0.
                    for (var i = default(uint); i <= lastIndex; i++)
                    {
                        var nextIndex = (int)((i + 1L) % m_FigureVertices.Count);
                        var pt = m_FigureVertices[(int)i].pt;
                        var nextPt = m_FigureVertices[nextIndex].pt;
                        var startNorm = m_FigureVertices[(int)i].interpNorm2;
                        var endNorm = m_FigureVertices[nextIndex].interpNorm1;
                        var array = new GraphicsVertex[6];
                        array[0].Position = new GraphicsVector(pt.X, pt.Y, m_FrontZ);
                        array[1].Position = new GraphicsVector(pt.X, pt.Y, m_BackZ);
                        array[2].Position = new GraphicsVector(nextPt.X, nextPt.Y, m_BackZ);
                        array[3].Position = new GraphicsVector(nextPt.X, nextPt.Y, m_BackZ);
                        array[4].Position = new GraphicsVector(nextPt.X, nextPt.Y, m_FrontZ);
                        array[5].Position = new GraphicsVector(pt.X, pt.Y, m_FrontZ);
                        array[0].Normal = new GraphicsVector(startNorm.X, startNorm.Y, 0f);
                        array[1].Normal = new GraphicsVector(startNorm.X, startNorm.Y, 0f);
                        array[2].Normal = new GraphicsVector(endNorm.X, endNorm.Y, 0f);
                        array[3].Normal = new GraphicsVector(endNorm.X, endNorm.Y, 0f);
                        array[4].Normal = new GraphicsVector(endNorm.X, endNorm.Y, 0f);
                        array[5].Normal = new GraphicsVector(startNorm.X, startNorm.Y, 0f);
                        var lastVertexIndex = (uint)(array.Length - 1);

                        for (var j = 0u; j <= lastVertexIndex; j++)
                        {
                            m_Vertices.Add(array[(int)j]);
                        }
                    }
                }
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.EndFigure(FigureEnd figureEnd)
            {
                EndFigure(figureEnd);
            }

            /// <summary>
            /// Direct2D calls the explicit TessellationSink.AddTriangles below; this public
            /// overload is empty.
            /// </summary>
            public void AddTriangles(Triangle[] triangles, uint trianglesCount)
            {
            }

            /// <summary>
            /// Each triangle becomes a front cap at z 0 facing -z and a back cap at z 2 facing +z.
            /// </summary>
            void SharpDX.Direct2D1.TessellationSink.AddTriangles(Triangle[] triangles)
            {
                checked
                {
                    var count = (uint)triangles.Length;
                    var lastIndex = (uint)(count - 1L);
                    for (var i = 0u; i <= lastIndex; i++)
                    {
                        var triangle = triangles[(int)i];
                        var edge1 = new RawVector2(triangle.Point2.X - triangle.Point1.X, triangle.Point2.Y - triangle.Point1.Y);
                        var edge2 = new RawVector2(triangle.Point3.X - triangle.Point2.X, triangle.Point3.Y - triangle.Point2.Y);
                        triangle.Point1 = D2DExtruder.SnapPoint(triangle.Point1);
                        triangle.Point2 = D2DExtruder.SnapPoint(triangle.Point2);
                        triangle.Point3 = D2DExtruder.SnapPoint(triangle.Point3);
                        // Winding is tested on the unsnapped points through the cross product of
                        // two edges; a negative value swaps the first two points so every front
                        // triangle has the same orientation. For example, (0,0),(1,0),(0,1) gives
                        // edges (1,0) and (-1,1) and a cross product of 1, so it is kept as is.
                        if (edge1.X * edge2.Y - edge1.Y * edge2.X < 0f)
                        {
                            var point = triangle.Point1;
                            triangle.Point1 = triangle.Point2;
                            triangle.Point2 = point;
                        }

                        var array = new GraphicsVertex[6];
                        array[0].Position = new GraphicsVector(triangle.Point1.X, triangle.Point1.Y, m_FrontZ);
                        array[1].Position = new GraphicsVector(triangle.Point2.X, triangle.Point2.Y, m_FrontZ);
                        array[2].Position = new GraphicsVector(triangle.Point3.X, triangle.Point3.Y, m_FrontZ);
                        // The back face lists the points as 2,1,3, reversing the front order so
                        // that it winds the other way when seen from the same side.
                        array[3].Position = new GraphicsVector(triangle.Point2.X, triangle.Point2.Y, m_BackZ);
                        array[4].Position = new GraphicsVector(triangle.Point1.X, triangle.Point1.Y, m_BackZ);
                        array[5].Position = new GraphicsVector(triangle.Point3.X, triangle.Point3.Y, m_BackZ);
                        array[0].Normal = new GraphicsVector(0.0f, 0.0f, -1.0f);
                        array[1].Normal = new GraphicsVector(0.0f, 0.0f, -1.0f);
                        array[2].Normal = new GraphicsVector(0.0f, 0.0f, -1.0f);
                        array[3].Normal = new GraphicsVector(0.0f, 0.0f, 1.0f);
                        array[4].Normal = new GraphicsVector(0.0f, 0.0f, 1.0f);
                        array[5].Normal = new GraphicsVector(0.0f, 0.0f, 1.0f);
                        var lastVertexIndex = (uint)(array.Length - 1L);
                        for (var j = 0u; j <= lastVertexIndex; j++)
                        {
                            m_Vertices.Add(array[(int)j]);
                        }
                    }
                }
            }

            /// <summary>
            /// Close on either interface has nothing to flush, because the vertices are already in
            /// m_Vertices.
            /// </summary>
            public void Close()
            {
            }

            void SharpDX.Direct2D1.SimplifiedGeometrySink.Close()
            {
                Close();
            }

            void SharpDX.Direct2D1.TessellationSink.Close()
            {
                Close();
            }
        }

        /// <summary>
        /// Holds per-vertex figure data: norm is the normal of the edge leaving the vertex,
        /// interpNorm1 is used by the wall of the edge arriving at it, and interpNorm2 by the wall
        /// of the edge leaving it.
        /// </summary>
        private struct Vertex2D
        {
            public GraphicsVector2 pt;

            public GraphicsVector2 norm;

            public GraphicsVector2 interpNorm1;

            public GraphicsVector2 interpNorm2;
        }
    }
}
