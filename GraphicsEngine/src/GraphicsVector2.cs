/*
 * Holds a two-dimensional value that survives a round trip through text: ToString writes each
 * coordinate with GraphicsXML.SingleToString and FromString reads them back with
 * GraphicsXML.SingleTryParse, so printing and parsing share one number format. Equality compares
 * the raw floats exactly, and the hash is built so that equal vectors hash alike.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// A point in two dimensions; the text form is "X,Y".
    /// </summary>
    [Vector2Animator]
    public struct GraphicsVector2
    {
        public float X;
        public float Y;

        public static readonly GraphicsVector2 Zero = new GraphicsVector2(0, 0);

        public GraphicsVector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return GraphicsXML.SingleToString(X) + "," + GraphicsXML.SingleToString(Y);
        }

        /// <summary>
        /// Input other than two comma-separated numbers leaves the vector unchanged.
        /// </summary>
        public void FromString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            string[] parts = value.Split(',');
            float x = 0, y = 0;
            // Both parts are parsed into locals first, so "3,abc" changes neither X nor Y, and
            // "1,2,3" fails the count check.
            if (parts.Length == 2 && GraphicsXML.SingleTryParse(parts[0], ref x) && GraphicsXML.SingleTryParse(parts[1], ref y))
            {
                X = x;
                Y = y;
            }
        }

        public static GraphicsVector2 operator +(GraphicsVector2 a, GraphicsVector2 b)
        {
            return new GraphicsVector2(a.X + b.X, a.Y + b.Y);
        }

        public static bool operator ==(GraphicsVector2 a, GraphicsVector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(GraphicsVector2 a, GraphicsVector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is GraphicsVector2 && this == (GraphicsVector2)obj;
        }

        public override int GetHashCode()
        {
            // Shifting Y's hash makes swapped coordinates such as (1,2) and (2,1) usually hash
            // differently, which a plain XOR of the two never would.
            return X.GetHashCode() ^ (Y.GetHashCode() << 2);
        }
    }
}
