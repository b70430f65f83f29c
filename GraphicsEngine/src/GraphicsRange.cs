/*
 * A pair of float points (X0, Y0) and (X1, Y1) that round-trips through a comma-separated string
 * and compares field by field.
 */
using System;

namespace GraphicsEngine
{
	[RangeAnimator]
	public struct GraphicsRange
	{
		public float X0;
		public float Y0;
		public float X1;
		public float Y1;
		public GraphicsRange(float xx0, float yy0, float xx1, float yy1)
		{
			this = new GraphicsRange();
			X0 = xx0;
			Y0 = yy0;
			X1 = xx1;
			Y1 = yy1;
		}
		public override string ToString()
		{
			return GraphicsXML.SingleToString(X0) + "," + GraphicsXML.SingleToString(Y0) + "," + GraphicsXML.SingleToString(X1) + "," + GraphicsXML.SingleToString(Y1);
		}
		public void FromString(string value)
		{
			if (!string.IsNullOrEmpty(value))	{
				string[] parts = value.Split(new char[] {
					','
				});
				// Only exactly four parts are parsed. Null, empty or any other count leaves all
				// four fields unchanged.
				if (parts.Length == 4)	{
					GraphicsXML.SingleTryParse(parts[0], ref this.X0);
					GraphicsXML.SingleTryParse(parts[1], ref this.Y0);
					GraphicsXML.SingleTryParse(parts[2], ref this.X1);
					GraphicsXML.SingleTryParse(parts[3], ref this.Y1);
				}
			}
		}

        public static bool operator == (GraphicsRange x, GraphicsRange y)
        {
            // Exact float comparison, so a NaN field makes two ranges unequal even when copied
            // from each other.
            if (x.X0 == y.X0 && x.Y0 == y.Y0 && x.X1 == y.X1 && x.Y1 == y.Y1)
                return true;
            return false;
        }

        public static bool operator != (GraphicsRange x, GraphicsRange y)
        {
            if (x == y)
                return false;
            return true;
        }
	}
}
