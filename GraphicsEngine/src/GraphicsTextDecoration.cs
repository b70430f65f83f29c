/*
 * Text decoration settings kept in a named property store rather than in fields. The constructor
 * registers each name with either a default value or a type, and every accessor reads and writes
 * through GetProperty or the Single helpers using the same name. A name used in an accessor but
 * not registered here has no entry to read.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("TextDecoration", true)]
	public class GraphicsTextDecoration : GraphicsProperties
	{
		/// <summary>
		/// The accessors below use string literals, not these constants, so both must keep the same
		/// spelling.
		/// </summary>
		public const string LOCATION_PROPERTY = "Location";

		public const string FILL_PROPERTY = "Fill";

		public const string STROKE_BRUSH_PROPERTY = "Stroke";

		public const string STROKE_THICKNESS_PROPERTY = "StrokeThickness";

		public const string STROKE_STYLE_PROPERTY = "StrokeStyle";

		public GraphicsTextDecorationLocation Location
		{
			get
			{
				// The value is stored as the enum and read back through the Visual Basic integer
				// conversion.
				return (GraphicsTextDecorationLocation)Conversions.ToInteger(this.GetProperty("Location").Value);
			}
			set
			{
				this.GetProperty("Location").Value = value;
			}
		}

		public GraphicsBrush FillBrush
		{
			get
			{
				return (GraphicsBrush)this.GetProperty("Fill").Value;
			}
			set
			{
				this.GetProperty("Fill").Value = value;
			}
		}

		public GraphicsBrush StrokeBrush
		{
			get
			{
				return (GraphicsBrush)this.GetProperty("Stroke").Value;
			}
			set
			{
				this.GetProperty("Stroke").Value = value;
			}
		}

		public float StrokeThickness
		{
			get
			{
				return this.GetPropertySingle("StrokeThickness");
			}
			set
			{
				this.SetPropertySingle("StrokeThickness", value);
			}
		}

		public GraphicsStrokeStyle StrokeStyle
		{
			get
			{
				return (GraphicsStrokeStyle)this.GetProperty("StrokeStyle").Value;
			}
			set
			{
				this.GetProperty("StrokeStyle").Value = value;
			}
		}

		public GraphicsTextDecoration()
		{
			// Location defaults to Underline and StrokeThickness to 0, while the brushes and the
			// stroke style are registered by type only.
			this.AddProperty("Location", (object)GraphicsTextDecorationLocation.Underline);
			this.AddProperty("Fill", typeof(GraphicsBrush));
			this.AddProperty("Stroke", typeof(GraphicsBrush));
			this.AddProperty("StrokeThickness", (object)0.0F);
			this.AddProperty("StrokeStyle", typeof(GraphicsStrokeStyle));
		}
	}
}
