using System;

namespace VZUtils
{
    public static class StringExt
    {
        public static void CheckSelfNullOrEmptyThrow(this string self, string name)
        {
            if (string.IsNullOrEmpty(self))
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// Reads the string as a whole number ("3" gives 3); false when it is not one.
        /// </summary>
        public static bool TryGetDigit(this string self, out int value)
        {
            return int.TryParse(self, out value);
        }

        /// <summary>
        /// The integer the text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt(this string s)
        {
            return int.TryParse(s, out int value) ? value : 0;
        }
    }
}
