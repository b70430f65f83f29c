/*
 * Builds a SharpDX matrix from transform properties by applying owner scale, scaling about a point
 * derived from the centre offset, rotation about an offset origin, and finally pan, and uses it to
 * project a surface's outline. The matrix made at construction is exposed through Matrix. The
 * projection methods rebuild it with owner scale set to 1 and the rotation origin's Z set to 0,
 * pass it to D3D11Helper, and ProjectRectangle reduces the projected points to their bounding box.
 */
using System.Drawing;
using GraphicsEngine;
using SharpDX;

namespace D2DEngine
{
    public class D3D11Transform : GraphicsTransformResource
    {
        private Matrix m_Matrix = Matrix.Identity;
        private GraphicsTransformProperties m_Properties;

        internal Matrix Matrix {
            get { return m_Matrix; }
        }

        public D3D11Transform(GraphicsTransformProperties props)
        {
            m_Properties = props;
            m_Matrix = CreateMatrix(props) ?? new Matrix();
        }

        private Matrix? CreateMatrix(GraphicsTransformProperties props)
        {
            GraphicsVector s = props.Scale;
            GraphicsVector os = props.OwnerScale;
            Matrix m = SharpDX.Matrix.Scaling(os.X, os.Y, os.Z);
            // The centre offset is doubled and its Y negated, so an offset of (0.25, 0.25, 0)
            // gives o = (0.5, -0.5, 0).
            Vector3 o = new Vector3(props.CenterOffset.X * 2, props.CenterOffset.Y * -2, props.CenterOffset.Z * 2);
            Vector3 m2 = new Vector3(-o.X * os.X, -o.Y * os.Y, -o.Z * os.Z);

            Vector3 sv = new Vector3(s.X, s.Y, s.Z);
            // Transformation scales by Scale about the point m2, the negated offset times owner
            // scale, and the result follows the owner scaling.
            m = SharpDX.Matrix.Multiply(m, SharpDX.Matrix.Transformation(m2, new SharpDX.Quaternion(), sv, new Vector3(), new SharpDX.Quaternion(), new Vector3()));

            GraphicsVector ro = props.RotateOrigin;
            GraphicsVector r = props.Rotate;
            // The rotation origin is shifted by the same converted offset as the scaling centre.
            ro.X += o.X;
            ro.Y += o.Y;
            ro.Z += o.Z;

            // The pivot is scaled by both scales so it matches the already scaled geometry; an
            // origin X of 1 with Scale X 2 and owner scale X 1 gives pivot X 2.
            Vector3 ov = new Vector3(ro.X * s.X * os.X, ro.Y * s.Y * os.Y, ro.Z * s.Z * os.Z);
            Matrix m3 = SharpDX.Matrix.Translation(ov);
            Matrix m4 = SharpDX.Matrix.Translation(-ov);
            // SharpDX matrices act on row vectors, so the leftmost factor applies first: translate
            // by ov, rotate with r.X as yaw, r.Y as pitch and r.Z as roll, then translate by -ov.
            Matrix m5 = SharpDX.Matrix.Multiply(SharpDX.Matrix.Multiply(m3, SharpDX.Matrix.RotationYawPitchRoll(r.X, r.Y, r.Z)), m4);
            Matrix m6 = SharpDX.Matrix.Multiply(m, m5);
            GraphicsVector v = props.Pan;
            // Pan is applied last, so it moves the result without being scaled or rotated.
            return SharpDX.Matrix.Multiply(m6, SharpDX.Matrix.Translation(v.X, v.Y, v.Z));
        }

        public override GraphicsRectangleF ProjectRectangle(GraphicsSize vp, GraphicsSize sz)
        {
            GraphicsTransformProperties p = m_Properties;
            p.OwnerScale = new GraphicsVector(1, 1, 1);
            p.RotateOrigin.Z = 0;
            Matrix? ma = CreateMatrix(p);
            PointF[] s = D3D11Helper.ProjectPolygonTopLeft(vp, sz, ma ?? new Matrix());
            GraphicsRectangleF r = new GraphicsRectangleF();
            // The rectangle is the bounding box of the projected points; points (10,5), (30,2) and
            // (25,40) give X 10, Y 2, Width 20 and Height 38.
            r.X = Min(s, false);
            r.Y = Min(s, true);
            r.Width = Max(s, false) - r.X;
            r.Height = Max(s, true) - r.Y;
            return r;
        }

        public PointF[] ProjectPolygon(GraphicsSize vp, GraphicsSize sz)
        {
            GraphicsTransformProperties p = m_Properties;
            p.OwnerScale = new GraphicsVector(1, 1, 1);
            p.RotateOrigin.Z = 0;
            Matrix? ma = CreateMatrix(p);
            return D3D11Helper.ProjectPolygonTopLeft(vp, sz, ma ?? new Matrix());
        }

        /// <summary>
        /// Needs at least one point, since it starts from p[0]; y chooses the Y coordinate instead
        /// of X.
        /// </summary>
        private float Min(PointF[] p, bool y)
        {
            float m = p[0].X;

            if (y) {
                m = p[0].Y;
            }

            for (int i = 0; i <= p.Length - 1; i++) {
                PointF v = p[i];
                if (y) {
                    if (v.Y < m) {
                        m = v.Y;
                    }
                } else if (v.X < m) {
                    m = v.X;
                }
            }

            return m;
        }

        /// <summary>
        /// Mirror of Min with the same non-empty requirement, keeping the largest value.
        /// </summary>
        private float Max(PointF[] p, bool y)
        {
            float m = p[0].X;

            if (y) {
                m = p[0].Y;
            }

            for (int i = 0; i <= p.Length - 1; i++) {
                PointF v = p[i];

                if (y) {
                    if (v.Y > m) {
                        m = v.Y;
                    }
                } else if (v.X > m) {
                    m = v.X;
                }
            }

            return m;
        }
    }
}
