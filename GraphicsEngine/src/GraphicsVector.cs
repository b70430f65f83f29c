using System;

namespace GraphicsEngine
{
    /// <summary>
    /// A point or size in three dimensions; the text form is "X,Y,Z".
    /// </summary>
    [VectorAnimator]
    public struct GraphicsVector
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly GraphicsVector Zero = new GraphicsVector(0, 0, 0);
        public static readonly GraphicsVector One2D = new GraphicsVector(1, 1, 0);

        public GraphicsVector(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public GraphicsVector(float x, float y) : this(x, y, 0)
        {
        }

        /// <summary>
        /// Raises each axis to at least the value of v on that axis.
        /// </summary>
        public void Min(GraphicsVector v)
        {
            X = Math.Max(X, v.X);
            Y = Math.Max(Y, v.Y);
            Z = Math.Max(Z, v.Z);
        }

        public override string ToString()
        {
            return GraphicsXML.SingleToString(X) + "," + GraphicsXML.SingleToString(Y) + "," + GraphicsXML.SingleToString(Z);
        }

        /// <summary>
        /// Reads "X,Y,Z" (or "X,Y"); other input leaves the vector unchanged.
        /// </summary>
        public void FromString(string value)
        {
            TryParse(value, ref this, 2);
        }

        /// <summary>
        /// True only for three comma-separated numbers, so a single number is never read as a vector.
        /// </summary>
        public static bool TryParse(string value, ref GraphicsVector v)
        {
            return TryParse(value, ref v, 3);
        }

        private static bool TryParse(string value, ref GraphicsVector v, int minParts)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            string[] parts = value.Split(',');
            if (parts.Length < minParts || parts.Length > 3)
                return false;
            float x = 0, y = 0, z = v.Z;
            if (!GraphicsXML.SingleTryParse(parts[0], ref x) || !GraphicsXML.SingleTryParse(parts[1], ref y))
                return false;
            if (parts.Length == 3 && !GraphicsXML.SingleTryParse(parts[2], ref z))
                return false;
            v = new GraphicsVector(x, y, z);
            return true;
        }

        public static GraphicsVector operator +(GraphicsVector a, GraphicsVector b)
        {
            return new GraphicsVector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static bool operator ==(GraphicsVector a, GraphicsVector b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(GraphicsVector a, GraphicsVector b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is GraphicsVector && this == (GraphicsVector)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
        }
    }
}
