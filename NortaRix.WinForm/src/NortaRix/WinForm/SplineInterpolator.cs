/*
 * Second derivatives are computed on the first Interpolate after any Add and cached in y2.
 * Interpolate then finds the bracketing segment and evaluates the cubic from its two end values
 * and their second derivatives.
 */
namespace NortaRix.WinForm
{
    /// <summary>
    /// A natural cubic spline through the added points (x ascending after sorting); with one point
    /// it is constant and with two a straight line. Outside the points it continues the end
    /// segments.
    /// </summary>
    public class SplineInterpolator
    {
        private readonly SortedList<double, double> points = new SortedList<double, double>();
        private double[] y2;

        public void Add(double x, double y)
        {
            // The SortedList indexer overwrites an existing x. Clearing y2 forces recomputation.
            points[x] = y;
            y2 = null;
        }

        public double Interpolate(double x)
        {
            int n = points.Count;
            if (n == 0)
                return 0;
            var xs = points.Keys;
            var ys = points.Values;
            if (n == 1)
                return ys[0];
            if (y2 == null)
                y2 = SecondDerivatives(xs, ys);

            // The scan stops at n - 1, so any x beyond the ends uses the first or last segment;
            // with xs {0, 1, 2} and x = 5, hi = 2 and lo = 1.
            int hi = 1;
            while (hi < n - 1 && xs[hi] < x)
                hi++;
            int lo = hi - 1;
            double h = xs[hi] - xs[lo];
            // a and b sum to 1. At x = xs[lo], a = 1 and b = 0, so the cubic terms vanish and the
            // result is ys[lo].
            double a = (xs[hi] - x) / h;
            double b = (x - xs[lo]) / h;
            return a * ys[lo] + b * ys[hi] + ((a * a * a - a) * y2[lo] + (b * b * b - b) * y2[hi]) * h * h / 6.0;
        }

        private static double[] SecondDerivatives(IList<double> xs, IList<double> ys)
        {
            int n = xs.Count;
            var d = new double[n];
            var u = new double[n];
            // Forward sweep of a tridiagonal solve; d[0] and u[0] stay 0, the natural end
            // condition. Keys are distinct, so no width is zero.
            for (int i = 1; i < n - 1; i++)
            {
                double sig = (xs[i] - xs[i - 1]) / (xs[i + 1] - xs[i - 1]);
                double p = sig * d[i - 1] + 2.0;
                d[i] = (sig - 1.0) / p;
                double slope = (ys[i + 1] - ys[i]) / (xs[i + 1] - xs[i]) - (ys[i] - ys[i - 1]) / (xs[i] - xs[i - 1]);
                u[i] = (6.0 * slope / (xs[i + 1] - xs[i - 1]) - sig * u[i - 1]) / p;
            }
            // With n = 2 the loop never runs, every d is 0, and the curve is a straight line.
            d[n - 1] = 0;
            for (int k = n - 2; k >= 0; k--)
                d[k] = d[k] * d[k + 1] + u[k];
            return d;
        }
    }
}
