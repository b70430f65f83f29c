/*
 * Converts between times of day and tick counts, and maps enum values to and from the Format and
 * Description of their ClockFormatAttribute. Each enum lookup walks every value of the enum,
 * compares values as Int32, and reads the first ClockFormatAttribute on the matching field by
 * reflection.
 */
using System;

namespace GraphicsEngine
{
	public static class DateTimeFormatHelper
	{
		/// <summary>
		/// Keeps only hours through milliseconds and drops the date, so 13:05:00 on any day gives
		/// the ticks of 13 h 5 min.
		/// </summary>
		public static long DateTimeToTimeSpan(DateTime dt)
		{
			return new TimeSpan(0, dt.Hour, dt.Minute, dt.Second, dt.Millisecond).Ticks;
		}

		/// <summary>
		/// Builds a DateTime on a fixed 1 January date from the time parts of the ticks. Days are
		/// dropped and each part's sign is removed, so a span of 25 hours gives 01:00.
		/// </summary>
		public static DateTime TimespanToDateTime(long tsOfTickers)
		{
			TimeSpan dt = TimeSpan.FromTicks(tsOfTickers);
			return new DateTime(2019, 1, 1, Math.Abs(dt.Hours), Math.Abs(dt.Minutes), Math.Abs(dt.Seconds), Math.Abs(dt.Milliseconds));
		}

		/// <summary>
		/// 得到枚举描述属性的Format
		/// </summary>
		public static string GetFormat<T>(T t) where T : Enum
		{
			// Returns null when no value equal to t has a ClockFormatAttribute.
			foreach (T d in Enum.GetValues(typeof(T)))
			{
				int key = Convert.ToInt32(d);
				if (Convert.ToInt32(t) == key)
				{
					object[] objArr = d.GetType().GetField(d.ToString()).GetCustomAttributes(typeof(ClockFormatAttribute), true);
					if (objArr != null && objArr.Length > 0)
					{
						ClockFormatAttribute attr = objArr[0] as ClockFormatAttribute;
						return attr.Format;
					}
				}
			}
			return null;
		}

		public static T GetFormatByString<T>(string format) where T : Enum
		{
			if (format == null)
			{
				return default(T);
			}

			// Surrounding spaces and every single quote are removed before the exact,
			// case-sensitive comparison, so "'HH:mm'" matches a Format of "HH:mm"; if nothing
			// matches, the result is default(T).
			format = format.Trim().Replace("'", "");
			foreach (T d in Enum.GetValues(typeof(T)))
			{
				int key = Convert.ToInt32(d);
				object[] objArr = d.GetType().GetField(d.ToString()).GetCustomAttributes(typeof(ClockFormatAttribute), true);
				if (objArr != null && objArr.Length > 0)
				{
					ClockFormatAttribute attr = objArr[0] as ClockFormatAttribute;
					if (attr.Format == format)
					{
						return (T)Enum.Parse(typeof(T), key.ToString());
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// 得到枚举描素性的Description
		/// </summary>
		public static string GetDesc<T>(T t) where T : Enum
		{
			//返回枚举值得属性
			foreach (T d in Enum.GetValues(typeof(T)))
			{
				int key = Convert.ToInt32(d);
				if (Convert.ToInt32(t) == key)
				{
					object[] objArr = d.GetType().GetField(d.ToString()).GetCustomAttributes(typeof(ClockFormatAttribute), true);
					if (objArr != null && objArr.Length > 0)
					{
						ClockFormatAttribute attr = objArr[0] as ClockFormatAttribute;
						return attr.Description;
					}
				}
			}
			// Returns an empty string, not null, when no attribute matches.
			return "";
		}
	}
}
