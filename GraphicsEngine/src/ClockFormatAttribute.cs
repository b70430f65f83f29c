/*
 * Attribute that pairs a format string with a description; DateTimeFormatHelper reads it from enum
 * fields.
 */
namespace GraphicsEngine
{
	public class ClockFormatAttribute : System.ComponentModel.DescriptionAttribute
	{
		public string Format { get; private set; }
		public ClockFormatAttribute(string format, string desc):base(desc)
		{
			this.Format = format;
		}
	}
}
