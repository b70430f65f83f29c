/*
 * Pairs a source and a destination point with the offset between them, computed once in the
 * constructor.
 */
namespace GraphicsEngine
{
    public struct GraphicsAlignSet
    {
        public GraphicsVector2 Src;
        public GraphicsVector2 Dst;
        public GraphicsVector2 Adjustment;

        public static GraphicsAlignSet Zero
        {
            get
            {
                return new GraphicsAlignSet();
            }
        }

        public GraphicsAlignSet(GraphicsVector2 s, GraphicsVector2 d)
        {
            this = new GraphicsAlignSet();

            Src = s;
            Dst = d;
            // Example: Src (2, 3) and Dst (5, 1) give Adjustment (3, -2). Adjustment is not
            // recomputed if Src or Dst are later assigned directly.
            Adjustment = new GraphicsVector2(Dst.X - Src.X, Dst.Y - Src.Y);
        }

        /// <summary>
        /// Equal only when all three vectors match.
        /// </summary>
        public static bool operator ==(GraphicsAlignSet x, GraphicsAlignSet y)
        {
            if (x.Src == y.Src && x.Dst == y.Dst && x.Adjustment == y.Adjustment)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(GraphicsAlignSet x, GraphicsAlignSet y)
        {
            if (x == y)
            {
                return false;
            }

            return true;
        }
    }
}
