/*
 * Integer width/height pair with field-wise equality. Empty is 0 × 0.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public struct GraphicsSize
	{
		public int Width;
		public int Height;
		public GraphicsSize(int w, int h)
		{
			this = new GraphicsSize();
			Width = w;
			Height = h;
		}
		public override string ToString()
		{
			// Formatted as "{Width=…,Height=…}".
			return "{Width=" + Conversions.ToString(Width) + ",Height=" + Conversions.ToString(Height) + "}";
		}

		public static bool operator == (GraphicsSize x, GraphicsSize y)
		{
			if (x.Width == y.Width && x.Height == y.Height)
				return true;
			return false;
		}

		public static bool operator != (GraphicsSize x, GraphicsSize y)
		{
			if (x == y)
				return false;
			return true;
		}

		public static GraphicsSize Empty = new GraphicsSize(0, 0);
	}
}
