/*
 * Formats text whose placeholders may carry countdown specifications. GetFormattedText passes the
 * input to string.Format with this object as provider and the current time as argument 0. Format
 * then renders each placeholder either as a CountdownParam value or as that argument formatted
 * normally.
 */
using System;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
    public class CountdownFormatter : ICustomFormatter, IFormatProvider
    {
        /// <summary>
        /// Adds the milliseconds to the Unix epoch converted to local time; ToTimeStamp reverses
        /// this and truncates to whole milliseconds.
        /// </summary>
        public static DateTime ToDateTimeUseMillseconds(long unixTimeStamp)
        {
            //默认为当前时区，需更改时区设置可修改代码
            System.DateTime dt = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

            //传入参数不能为10位时间戳，需*1000
            dt = dt.AddMilliseconds(unixTimeStamp);
            return dt;
        }
        public static long ToTimeStamp(DateTime dt)
        {
            System.DateTime startTime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (long)(dt - startTime).TotalMilliseconds;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // A format whose first '|' field is COUNT renders the countdown and ignores arg; any
            // other format falls back to standard formatting of arg.
            var cp = CountdownParam.Parse(format);
            if (cp != null)
                return cp.ToFinalTSString();
            else
                return string.Format("{0:" + format + "}", RuntimeHelpers.GetObjectValue(arg));
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            else
                return null;
        }

        string ICustomFormatter.Format(string format, object arg, IFormatProvider formatProvider)
        {
            return Format(format, arg, formatProvider);
        }

        public string GetFormattedText(string input)
        {
            try
            {
                string output = string.Format(this, input, DateTime.Now);
                return output;
            }
            catch (NotSupportedException)
            {
                // NotSupportedException returns the input untouched without logging; any other
                // failure, such as a malformed placeholder, is written to the console before the
                // input is returned.
                return input;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return input;
            }
        }
    }
}
