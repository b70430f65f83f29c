using System;
using System.Drawing;
using System.Threading;

namespace D2DEngine.Tests
{
    static class Util
    {
        /// <summary>Polls until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            // The deadline uses UTC time, so a change of local clock cannot stretch or cut the
            // wait.
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                if (cond()) return true;
                Thread.Sleep(20);
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return cond();
        }

        /// <summary>
        /// The rectangle must lie inside the bitmap, or GetPixel throws.
        /// </summary>
        public static int Count(Bitmap b, Rectangle r, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                    if (match(b.GetPixel(x, y))) n++;
            return n;
        }

        public static bool Any(Bitmap b, Rectangle r, Func<Color, bool> match)
        {
            return Count(b, r, match) > 0;
        }
    }
}
