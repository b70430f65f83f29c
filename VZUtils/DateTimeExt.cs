using System;

namespace VZUtils
{
    /// <summary>
    /// Date and time texts in the Chinese form.
    /// </summary>
    public static class DateTimeExt
    {
        /// <summary>
        /// "yyyy年MM月dd日 HH时mm分ss秒"; with milliseconds the thousandths follow ("fff毫秒").
        /// </summary>
        public static string ToChineseDateTimeString(this DateTime time, bool milliseconds)
        {
            return time.ToString(milliseconds ? "yyyy年MM月dd日 HH时mm分ss秒fff毫秒" : "yyyy年MM月dd日 HH时mm分ss秒");
        }
    }
}
