using System.Drawing;

namespace NortaRix.WinForm
{
    /// <summary>
    /// Small number and geometry helpers of CurveControl.
    /// </summary>
    public static class Utility
    {
        public static float Lerp(float from, float to, float frac)
        {
            return from + frac * (to - from);
        }

        public static int Clamp(int x, int min, int max)
        {
            return x < min ? min : x > max ? max : x;
        }

        public static double Clamp(double x, double min, double max)
        {
            return x < min ? min : x > max ? max : x;
        }

        /// <summary>
        /// A square of side 2 * halfSize centred on the point.
        /// </summary>
        public static RectangleF RectangleFromCenter(PointF center, float halfSize)
        {
            return new RectangleF(center.X - halfSize, center.Y - halfSize, halfSize * 2, halfSize * 2);
        }
    }
}
