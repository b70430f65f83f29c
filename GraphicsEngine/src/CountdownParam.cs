/*
 * Describes one countdown or count-up timer and stores it inside text as a token of the form
 * {index:COUNT|s..|e..|o..|l..|r..|p..|f..}. ParseSrcString locates and decodes a token, and
 * ToFormat encodes one. Delete, SaveOrUpdate and Oper use the positions that ParseSrcString
 * reports to splice the result back into the text. The shown time is computed on demand from the
 * state, the start and end spans, the play and pause moments and the span saved at the last pause,
 * so nothing ticks in the background.
 */
using System;

namespace GraphicsEngine
{
    public class CountdownParam
    {
        //从这个时间开始
        public TimeSpan StartTS { get; set; }

        /// <summary>
        /// The shown span saved by a pause; when set, counting resumes from it instead of from
        /// StartTS, and null means no span was saved.
        /// </summary>
        public TimeSpan? LastTS { get; set; }

        //到这个时间为止
        public TimeSpan EndTS { get; set; }

        /// <summary>
        /// Zero span, shown when timing data is missing or inconsistent.
        /// </summary>
        private static readonly TimeSpan DEFAULT_TS = new TimeSpan(0);

        /// <summary>
        /// Local time when counting last started or resumed; the token carries it as milliseconds
        /// from the local-time epoch.
        /// </summary>
        public DateTime? PlayDT { get; set; }
        //暂停时间
        public DateTime? PauseDT { get; set; }

        //倒计时状态
        public GraphicsCountdownState State { get; set; }

        /// <summary>
        /// TimeSpan custom format used by FormatBigmmss; null or empty gives TimeSpan's default
        /// text.
        /// </summary>
        public string Format { get; set; }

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

        public static CountdownParam ParseSrcString(string str)
        {
            return ParseSrcString(str, 0, out var _, out var _);
        }

        /// <summary>
        /// Finds the first "{index:COUNT" and the first '}' after it, reports both positions
        /// through sIndex and eIndex, and parses the text between them. With no closing brace eI is
        /// -1, so cLen is at most zero and null is returned, while sIndex still holds the start.
        /// </summary>
        public static CountdownParam ParseSrcString(string str, int index, out int sIndex, out int eIndex)
        {
            sIndex = -1;
            eIndex = -1;
            if (string.IsNullOrEmpty(str))
                return null;

            string tokenStart = "{" + index + ":COUNT";
            string tokenEnd = "}";
            int sI = str.IndexOf(tokenStart);
            sIndex = sI;
            if (sI == -1)
                return null;

            int eI = str.IndexOf(tokenEnd, sI);
            eIndex = eI;
            int cLen = eI - sI + 1;
            if (cLen <= 0)
                return null;
            str = str.Substring(sI, cLen);

            CountdownParam cp = Parse(str.Replace("{" + index + ":", "").Replace("}", ""));
            return cp;
        }


        /// <summary>
        /// Fields are matched by first letter, case-insensitively and in any order, and unknown
        /// fields are skipped. A bad s, e or o value rejects the whole token. By contrast, l, r and
        /// p values that are not positive become null, which is how the -1 written by ToFormat
        /// round-trips. The f field keeps the rest of its text as it is.
        /// </summary>
        public static CountdownParam Parse(string str)
        {
            var parm = str.Split('|');
            if (parm == null || parm.Length == 0)
                return null;

            if (parm[0].ToUpper() != "COUNT")
                return null;

            CountdownParam param = new CountdownParam();
            for (int i = 1; i < parm.Length; i++)
            {
                string p = parm[i];
                if (p.StartsWith("s", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (long.TryParse(valueText, out long value))
                        param.StartTS = TimeSpan.FromTicks(value);
                    else
                        return null;
                }
                else if (p.StartsWith("e", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (long.TryParse(valueText, out long value))
                        param.EndTS = TimeSpan.FromTicks(value);
                    else
                        return null;
                }
                else if (p.StartsWith("o", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (int.TryParse(valueText, out int value))
                        param.State = (GraphicsCountdownState)value;
                    else
                        return null;
                }
                else if (p.StartsWith("r", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (long.TryParse(valueText, out long value) && value > 0)
                        param.PlayDT = ToDateTimeUseMillseconds(value);
                    else
                        param.PlayDT = null;
                }
                else if (p.StartsWith("p", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (long.TryParse(valueText, out long value) && value > 0)
                        param.PauseDT = ToDateTimeUseMillseconds(value);
                    else
                        param.PauseDT = null;
                }
                else if (p.StartsWith("l", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    if (long.TryParse(valueText, out long value) && value > 0)
                        param.LastTS = TimeSpan.FromTicks(value);
                    else
                        param.LastTS = null;
                }
                else if (p.StartsWith("f", StringComparison.OrdinalIgnoreCase))
                {
                    string valueText = p.Remove(0, 1);
                    param.Format = valueText;
                }
            }
            return param;
        }

        /// <summary>
        /// Removes the whole token, braces included; text without a parsable token comes back
        /// unchanged.
        /// </summary>
        public static string Delete(string input, int index = 0)
        {
            var param = ParseSrcString(input, index, out var start, out var end);
            if (param != null)
            {
                string rStr = input.Remove(start, end - start + 1);
                return rStr;
            }

            return input;
        }

        /// <summary>
        /// Replaces a parsable existing token in place. Otherwise it inserts a new token at
        /// startIndex: -1 or a value past the end appends, and any other negative value inserts at
        /// the front, so -5 inserts at 0. A token that is found but fails to parse stays, and a
        /// second one is added. The token written here always uses placeholder index 0.
        /// </summary>
        public static string SaveOrUpdate(string input, CountdownParam param, int startIndex = -1, int index = 0)
        {
            var existing = ParseSrcString(input, index, out var start, out var end);
            if (start > -1 && existing != null)
            {
                //覆盖
                string rStr = input.Remove(start, end - start + 1);
                rStr = rStr.Insert(start, param.ToFormat(0));
                return rStr;
            }
            else
            {
                //添加
                int insertIndex = startIndex;
                if (insertIndex > input.Length)
                    insertIndex = -1;
                if (insertIndex == -1)
                    insertIndex = input.Length;
                if (insertIndex < 0)
                    insertIndex = 0;

                string rStr = input.Insert(insertIndex, param.ToFormat(0));
                return rStr;

            }
        }

        /// <summary>
        /// Moves the token's timer to the requested state and rewrites the token. A request for the
        /// current state returns the input unchanged, except that a finished Playing timer may be
        /// played or paused again. isEnd only becomes true for a Playing timer. So a pause keeps
        /// LastTS and a later Play resumes from it, while Stop clears LastTS so the next Play
        /// starts from StartTS.
        /// </summary>
        public static string Oper(string input, GraphicsCountdownState state, int index = 0)
        {
            var param = ParseSrcString(input, index, out var start, out var end);
            if (param != null)
            {
                bool bIsEnd = false;
                double stopNowDiffMS = 0.0;
                var ts = param.ToFinalTS(out bIsEnd, out stopNowDiffMS);

                if (!bIsEnd && state == GraphicsCountdownState.Playing && param.State == state)
                    return input;
                if (!bIsEnd && state == GraphicsCountdownState.Paused && param.State == state)
                    return input;
                if (state == GraphicsCountdownState.Stopped && param.State == state)
                    return input;

                param.State = state;

                switch (state)
                {
                    case GraphicsCountdownState.Stopped:
                        param.PauseDT = null;
                        param.LastTS = null;
                        break;
                    case GraphicsCountdownState.Playing:
                        // A finished timer drops its saved span so that it restarts from StartTS;
                        // otherwise counting continues from LastTS when present, measured from the
                        // new PlayDT.
                        if (bIsEnd)
                        {
                            param.LastTS = null;
                            param.PauseDT = null;
                        }

                        param.PlayDT = DateTime.Now;
                        break;
                    case GraphicsCountdownState.Paused:
                        if (!bIsEnd)
                        {
                            //计算当前的时间
                            param.LastTS = ts;
                            //设定暂停时间为现在
                            param.PauseDT = DateTime.Now;
                        }
                        else
                        {
                            // Pausing a timer that has already reached its end stops it instead.
                            param.State = GraphicsCountdownState.Stopped;
                            param.PauseDT = null;
                            param.LastTS = null;
                        }
                        break;
                }

                string rStr = input.Remove(start, end - start + 1);
                rStr = rStr.Insert(start, param.ToFormat(0));
                return rStr;
            }
            return input;
        }


        public string DefaultDisplay()
        {
            return FormatBigmmss(DEFAULT_TS, Format);
        }

        /// <summary>
        /// Returns true only in the first third of a second after a Playing timer reaches EndTS,
        /// because stopNowDiffMS is then the time already spent at the end. For example, ending 200
        /// ms ago gives true and 500 ms ago gives false. A missing token gives false.
        /// </summary>
        public static bool IsEnd(string str)
        {
            bool isEnd = false;
            double stopNowDiffMS = 0.0;
            var p = ParseSrcString(str);
            p?.ToFinalTS(out isEnd, out stopNowDiffMS);
            if (isEnd && stopNowDiffMS > 0.333 * 1000.0)
                isEnd = false;
            return isEnd;
        }

        private string CalcTSString(bool reverse, DateTime now)
        {
            string rStr = FormatBigmmss(CalcTS(reverse, now, out bool _, out double _), Format);
            return rStr;
        }

        /// <summary>
        /// The remaining span is the distance from LastTS, or else StartTS, to EndTS. Elapsed time
        /// since PlayDT is capped at that span, then added when counting up or subtracted when
        /// counting down, so the result stops exactly at EndTS. stopNowDiffMS is the gap between
        /// now and the moment the end is reached. Example: StartTS 10 min, EndTS 0 and PlayDT 3 min
        /// ago give 7 min; PlayDT 12 min ago gives 0, isEnd true and a gap of 120000 ms.
        /// </summary>
        private TimeSpan CalcTS(bool reverse, DateTime now, out bool isEnd, out double stopNowDiffMS)
        {
            stopNowDiffMS = 0.0;
            isEnd = false;
            TimeSpan startTS = !LastTS.HasValue ? StartTS : LastTS.Value;
            long originTicks = Math.Abs(startTS.Ticks - EndTS.Ticks);
            var originTS = TimeSpan.FromTicks(originTicks);

            if (!PlayDT.HasValue)
                return DEFAULT_TS;

            if (PlayDT.Value + originTS < now)
            {
                stopNowDiffMS = (now - (PlayDT.Value + originTS)).TotalMilliseconds;
            }
            else
            {
                stopNowDiffMS = (PlayDT.Value + originTS - now).TotalMilliseconds;
            }

            var toEnd = ((PlayDT.Value + originTS < now ? PlayDT.Value + originTS : now) - PlayDT.Value);
            var displayTS = !reverse ? toEnd + startTS : startTS - toEnd;
            isEnd = displayTS == this.EndTS;
            return displayTS;
        }



        public string ToFinalTSString()
        {
            var text = FormatBigmmss(ToFinalTS(out bool isEnd, out double stopNowDiffMS), Format);
            return text;
        }

        /// <summary>
        /// Direction is decided by comparing StartTS with EndTS. Playing computes the live value
        /// and Stopped shows StartTS. Paused shows LastTS only when PlayDT and PauseDT both exist
        /// in that order, and zero otherwise. isEnd and stopNowDiffMS stay false and zero outside
        /// Playing.
        /// </summary>
        public TimeSpan ToFinalTS(out bool isEnd, out double stopNowDiffMS)
        {
            stopNowDiffMS = 0;
            isEnd = false;
            bool reverse = StartTS > EndTS;
            var now = DateTime.Now;

            if (State == GraphicsCountdownState.Playing)
                return CalcTS(reverse, now, out isEnd, out stopNowDiffMS);
            else if (State == GraphicsCountdownState.Stopped)
                return StartTS;
            else if (State == GraphicsCountdownState.Paused)
            {
                if (!PlayDT.HasValue)
                    return DEFAULT_TS;
                if (!PauseDT.HasValue)
                    return DEFAULT_TS;
                if (PlayDT.Value > PauseDT.Value)
                    return DEFAULT_TS;

                if (!LastTS.HasValue)
                    return TimeSpan.Zero;
                return LastTS.Value;
            }

            return DEFAULT_TS;
        }

        /// <summary>
        /// A leading "mm" lets minutes exceed 59. Example: 125 min 5 s with "mm:ss" gives "125:05".
        /// Quote characters are ignored when looking for the leading "mm".
        /// </summary>
        public static string FormatBigmmss(TimeSpan ts, string format)
        {
            if (string.IsNullOrEmpty(format))
                return ts.ToString();
            // Quotes are ignored only for the leading "mm" test; the split below works on the
            // original format.
            var f = format.Replace("'", "");
            //判断是否包含分钟
            if (f.IndexOf("mm") == 0)
            {
                //去除mm       
                var right = format.Replace("mm", "");
                //移除前置分割符:
                if (right.IndexOf("':'") == 0)
                    right = right.Remove(0, 3);
                else if (right.IndexOf(":") == 0)
                    right = right.Remove(0, 1);
                //获取剩余的字符
                var rightStr = ts.ToString(right);

                // By this point "mm':'ss" has become "ss", which is formatted as "05" and rejoined
                // with a plain colon; a format of just "mm" leaves no remainder and prints whole
                // minutes only.
                rightStr = !string.IsNullOrEmpty(right) ? ":" + rightStr : "";
                //获取分钟 
                double dMinute = ts.TotalMinutes;
                // Flooring the total gives whole minutes, so 2 h 5 min 30 s gives 125; a single
                // digit is padded to two, so 7 becomes "07".
                dMinute = Math.Floor(dMinute);
                string minuteStr = dMinute.ToString("f0");
                //小于2位，补前置0
                if (minuteStr?.Length == 1)
                    minuteStr = "0" + minuteStr;
                return minuteStr + rightStr;
            }
            // Other formats go straight to TimeSpan.ToString, so separators must be quoted, as in
            // "hh':'mm".
            return ts.ToString(format);
        }

        /// <summary>
        /// Writes every field, with null LastTS, PlayDT and PauseDT written as -1, which Parse
        /// turns back into null, and State written as its integer value. For example, StartTS of 10
        /// min and EndTS of 0 write s6000000000 and e0.
        /// </summary>
        public string ToFormat(int index = 0)
        {
            string p = "{" + index + ":COUNT" +
                "|s" + this.StartTS.Ticks +
                "|e" + this.EndTS.Ticks +
                "|o" + (int)this.State +
                "|l" + (LastTS.HasValue ? this.LastTS.Value.Ticks : -1) +
                "|r" + (PlayDT.HasValue ? ToTimeStamp(PlayDT.Value) : -1) +
                "|p" + (PauseDT.HasValue ? ToTimeStamp(PauseDT.Value) : -1) +
                "|f" + this.Format +
                "}";

            return p;
        }

        public override string ToString()
        {
            return ToFormat();
        }
    }
}
