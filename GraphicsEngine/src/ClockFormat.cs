/*
 * Two enums whose members each carry a ClockFormatAttribute pairing a format pattern with a
 * display label. ClockFormat patterns wrap a date-time pattern in a {0:...} composite placeholder.
 * CountdownFormat patterns are bare.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// ClockFormat
    /// </summary>
    public enum ClockFormat
    {
        /// <summary>
        /// None carries an empty pattern, unlike every other member.
        /// </summary>
        [ClockFormatAttribute("", "无")]
        None = 0,

        /// <summary>
        /// Members 1 to 4 differ only in 24 or 12 hour clock (HH/H versus hh/h) and in whether the
        /// hour is padded to two digits.
        /// </summary>
        [ClockFormatAttribute("{0:HH:mm:ss}", "Time of day 24 hour 00-24")]
        ZeroHHmmss = 1,

        [ClockFormatAttribute("{0:H:mm:ss}", "Time of day 24 hour 0-24")]
        ZeroHmmss = 2,

        [ClockFormatAttribute("{0:hh:mm:ss}", "Time of day 12 hour 00-12")]
        Zerohhmmss = 3,
        [ClockFormatAttribute("{0:h:mm:ss}", "Time of day 12 hour 0-12")]
        Zerohmmss = 4,
        [ClockFormatAttribute("{0:h:mm tt}", "Time of day 12 hour 0-12 with AM PM")]
        Zerohmmtt = 5,
        [ClockFormatAttribute("{0:3:00 PM|HH:mm:ss}", "Countdown to Time")]
        Zero300PMHHmmss = 6,
        [ClockFormatAttribute("{0:dd/MM/yy}", "Date International")]
        ZeroddMMyy = 7,
        [ClockFormatAttribute("{0:MM/dd/yy}", "Date USA")]
        ZeroMMddyy = 8,
        [ClockFormatAttribute("{0:dd/MM/yy H:mm:ss}", "Date and Time")]
        ZeroddMMyyHmmss = 9,
    }

    /// <summary>
    /// CountdownFormat
    /// </summary>
    public enum CountdownFormat
    {
        [ClockFormatAttribute("", "无")]
        None = 0,

        /// <summary>
        /// These patterns lack the {0:...} wrapper that ClockFormat uses, and they narrow from
        /// hours down to seconds only.
        /// </summary>
        [ClockFormatAttribute("hh:mm:ss", "时分秒(hh:mm:ss)")]
        hhmmss = 1,

        [ClockFormatAttribute("mm:ss", "分秒(mm:ss)")]
        mmss = 2,
        [ClockFormatAttribute("ss", "秒(ss)")]
        ss = 3,
    }
}
