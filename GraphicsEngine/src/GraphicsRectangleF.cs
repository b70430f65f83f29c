/*
 * Float rectangle stored as its top-left corner plus size, with Top = Y and Bottom = Y + Height.
 * It provides field-wise equality, union, point containment, corner lists and construction from
 * two points. Negative sizes are not normalized, except in FromPoints.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace GraphicsEngine
{
	public struct GraphicsRectangleF
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;
		public float Left {
			get {
				return X;
			}
		}
		public float Right {
			get {
				return X + Width;
			}
		}
		public float Bottom {
			get {
				return Y + Height;
			}
		}
		public float Top {
			get {
				return Y;
			}
		}
		/// <summary>
		/// All fields are zero, so a union with Empty still stretches to include the origin.
		/// </summary>
		public static GraphicsRectangleF Empty {
			get {
				return new GraphicsRectangleF();
			}
		}
		public GraphicsVector2 Location {
			get {
				return new GraphicsVector2(this.X, this.Y);
			}
		}
		public GraphicsRectangleF(float sx, float sy, float sw, float sh)
		{
			this = new GraphicsRectangleF();
			X = sx;
			Y = sy;
			Width = sw;
			Height = sh;
		}

        #region Operators

        public static bool operator == (GraphicsRectangleF x, GraphicsRectangleF y)
        {
            if (x.X == y.X && x.Y == y.Y && x.Width == y.Width && x.Height == y.Height)
                return true;
            return false;
        }

        public static bool operator != (GraphicsRectangleF x, GraphicsRectangleF y)
        {
            if (x == y)
                return false;
            return true;
        }

        #endregion

		public static GraphicsRectangleF Union(GraphicsRectangleF a, GraphicsRectangleF b)
		{
			// Example: (0,0,10,10) with (5,5,10,10) gives left 0, right 15, top 0, bottom 15, so
			// the result is (0,0,15,15).
			float left = System.Math.Min(a.X, b.X);
			float right = System.Math.Max(a.X + a.Width, b.X + b.Width);
			float top = System.Math.Min(a.Y, b.Y);
			float bottom = System.Math.Max(a.Y + a.Height, b.Y + b.Height);
			return new GraphicsRectangleF(left, top, right - left, bottom - top);
		}
		public static GraphicsRectangleF Offsets(GraphicsRectangleF smaller, GraphicsRectangleF larger)
		{
			// Position and size differences of larger minus smaller. No containment check is made,
			// so results can be negative.
			return new GraphicsRectangleF(larger.X - smaller.X, larger.Y - smaller.Y, larger.Width - smaller.Width, larger.Height - smaller.Height);
		}
		public override string ToString()
		{
			return "{x=" + Conversions.ToString(X) + ",y=" + Conversions.ToString(Y) + ",width=" + Conversions.ToString(Width) + ",height=" + Conversions.ToString(Height) + "}";
		}
		public bool Contains(GraphicsVector2 p)
		{
			bool result;
			// Edges are inclusive, so a point exactly on Right or Bottom counts as inside.
			if (p.X >= X && p.Y >= Y && p.X <= Right && p.Y <= Bottom)	{
				result = true;
			}
			else	{
				result = false;
			}
			return result;
		}
		public GraphicsVector2[] GetPoints()
		{
			// Corners run top-left, top-right, bottom-right, bottom-left.
			GraphicsVector2[] points = new GraphicsVector2[4];
			points[0].X = X;
			points[0].Y = Y;
			points[1].X = Right;
			points[1].Y = Y;
			points[2].X = Right;
			points[2].Y = Bottom;
			points[3].X = X;
			points[3].Y = Bottom;
			return points;
		}
		public GraphicsVector2[] GetPointsWithCenter()
		{
			GraphicsVector2[] points = new GraphicsVector2[5];
			points[0].X = X;
			points[0].Y = Y;
			points[1].X = Right;
			points[1].Y = Y;
			points[2].X = Right;
			points[2].Y = Bottom;
			points[3].X = X;
			points[3].Y = Bottom;
			// The fifth point is the centre, appended after the same four corners.
			points[4].X = X + (Width / 2f);
			points[4].Y = Y + (Height / 2f);
			return points;
		}
		public static GraphicsRectangleF FromPoints(GraphicsVector2 a, GraphicsVector2 b)
		{
			// Any two opposite corners give the same rectangle. For example, (10,2) and (4,8) give
			// (4,2,6,6).
			float sx = System.Math.Abs(a.X - b.X);
			float sy = System.Math.Abs(a.Y - b.Y);
			float xx = System.Math.Min(a.X, b.X);
			float xy = System.Math.Min(a.Y, b.Y);
			return new GraphicsRectangleF(xx, xy, sx, sy);
		}
	}
}
