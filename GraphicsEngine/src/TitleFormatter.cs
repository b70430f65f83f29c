/*
 * Formats text whose placeholders can show a countdown, acting as the custom formatter that
 * string.Format consults. GetFormattedText passes the current time as argument 0. Each
 * placeholder's format goes first to CountdownParam, then to the "target|format" countdown rule,
 * and otherwise to standard formatting of the argument. Any formatting error returns the input
 * unchanged.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public class TitleFormatter : ICustomFormatter, IFormatProvider
	{

		public bool IsEndRecord
		{
			get;
			set;
		}

		/// <summary>
		/// Reads a "{0:target|format}" placeholder and returns true once the target time has been
		/// reached. Text without a "|" part or with an unparseable target returns false.
		/// </summary>
		public bool IsEnd(string input)
		{
			bool result = false;
			string[] array = input.TrimStart(new char[]
			{
				'{',
				'0',
				':'
			}).TrimEnd(new char[]
			{
				'}'
			}).Split(new char[]
			{
				'|'
			});
			DateTime dateTime;
			if (array.Length >= 2 && DateTime.TryParse(array[0], out dateTime))
			{
				long ticksLeft = dateTime.Subtract(DateTime.Now).Ticks;
				if (ticksLeft < 0L)
				{
					ticksLeft = 0L;
				}
				result = (ticksLeft <= 0L);
			}
			return result;
		}

		/// <summary>
		/// A format of the form "target|pattern" shows the time left until the target, clamped at
		/// zero and written with the pattern. For example, 90 minutes left with "HH:mm:ss" gives
		/// "01:30:00". Any other format is applied to the argument as usual.
		/// </summary>
		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
            if (format != null && format.Contains("|"))
            {
                string[] array = format.Split(new char[]
                {
                    '|'
                });
                DateTime dateTime;
                if (DateTime.TryParse(array[0], out dateTime))
                {
                    long ticksLeft = dateTime.Subtract(DateTime.Now).Ticks;
                    if (ticksLeft < 0L)
                    {
                        ticksLeft = 0L;
                    }
                    return new DateTime(ticksLeft).ToString(array[1]);
                }
            }
            return string.Format("{0:" + format + "}", arg);
        }

        /// <summary>
        /// A format that CountdownParam can parse takes priority over the rules in the public
        /// Format.
        /// </summary>
        string ICustomFormatter.Format(string format, object arg, IFormatProvider formatProvider)
		{
			CountdownParam countdownParam = CountdownParam.Parse(format);
			if (countdownParam != null)
			{
				return countdownParam.ToFinalTSString();
			}
			return this.Format(format, arg, formatProvider);
		}

		public object GetFormat(Type formatType)
		{
			if (formatType == typeof(ICustomFormatter))
			{
				return this;
			}
			return null;
		}

		object IFormatProvider.GetFormat(Type formatType)
		{
			return this.GetFormat(formatType);
		}

		/// <summary>
		/// The formatting error is recorded and cleared in the Visual Basic error state, and the
		/// raw input is returned instead.
		/// </summary>
		public string GetFormattedText(string input)
		{
			string result;
			try
			{
				result = string.Format(this, input, DateTime.Now);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				result = input;
			}
			return result;
		}
	}
}
