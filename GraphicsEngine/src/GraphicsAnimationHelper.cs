/*
 * Maps a normalised position in 0..1 through an easing curve. GraphicsAnimation calls Interpolate
 * each frame with its cached interpolation, and any kind not listed returns the position
 * unchanged.
 */
using System;

namespace GraphicsEngine
{
    public sealed class GraphicsAnimationHelper
    {
        public static float Interpolate(GraphicsInterpolation i, float position)
        {
            switch (i)
            {
                case GraphicsInterpolation.CubicEasingInOut:
                    return (float)CubicEasingInOut(position);
                case GraphicsInterpolation.CubicEasingIn:
                    return (float)CubicEasingIn(position);
                case GraphicsInterpolation.CubicEasingOut:
                    return (float)CubicEasingOut(position);
                case GraphicsInterpolation.BounceIn:
                    return (float)Bounce(position);
                case GraphicsInterpolation.BounceOut:
                    return (float)BounceOut(position);
                default:
                    return position;
            }
        }

        /// <summary>
        /// With exponent 3 and bounciness 2, f is 11, and k picks the segment that position * 11
        /// falls in. Each segment is a downward arc, with peaks of 1/8, 1/4, 1/2 and 1 for k = 0 to
        /// 3. Position 0 gives 0, and position 1 gives k = 3, p = 1, q = 0 and a result of 1.
        /// </summary>
        public static float Bounce(float position)
        {
            double n = Math.Max(3, 0);
            double bounciness = 2d;
            double s = Math.Pow(bounciness, n);
            double d = 1.0d - bounciness;
            double f = (1.0d - s) / d + s * 0.5d;
            double g = position * f;
            double k = Math.Floor(Math.Log(-g * (1.0d - bounciness) + 1.0d, bounciness));
            double h = k + 1.0d;
            double m = (1.0d - Math.Pow(bounciness, k)) / (d * f);
            double l = (1.0d - Math.Pow(bounciness, h)) / (d * f);
            double p = (m + l) * 0.5d;
            double q = position - p;
            double y = p - m;

            return (float)(-(Math.Pow(1 / bounciness, n - k) / (y * y)) * (q - y) * (q + y));
        }

        public static float BounceOut(float position)
        {
            // Mirrors Bounce in both axes: 0 still maps to 0 and 1 to 1, but the large arc comes
            // first and the small bounces at the end.
            position = 1 - position;

            return 1 - Bounce(position);
        }

        public static float CubicEasingInOut(float position)
        {
            float f1;
            // Cubic on each half, joined at 0.5: 0.25 maps to 0.0625 and 0.75 to 0.9375.
            if (position >= 0.5)
            {
                f1 = (1f - position) * 2f;
                f1 = f1 * f1 * f1;
                return (float)((1.0 - f1) * 0.5 + 0.5);
            }
            else
            {
                f1 = position * 2f;
                f1 = f1 * f1 * f1;
                return (float)(f1 * 0.5);
            }
        }

        public static float CubicEasingIn(float position)
        {
            // Fast start, slow finish: 0.5 maps to 0.875.
            float f1 = 1f - position;
            f1 = f1 * f1 * f1;
            return 1f - f1;
        }

        public static float CubicEasingOut(float position)
        {
            // Slow start, fast finish: 0.5 maps to 0.125.
            float f1 = position;
            return f1 * f1 * f1;
        }

    }
}
