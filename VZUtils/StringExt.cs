namespace VZUtils
{
    /// <summary>
    /// String conversions.
    /// </summary>
    public static class StringExt
    {
        /// <summary>
        /// The integer the text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt(this string s)
        {
            return int.TryParse(s, out int value) ? value : 0;
        }
    }
}
