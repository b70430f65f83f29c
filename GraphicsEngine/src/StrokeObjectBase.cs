/*
 * Abstract drawable base that adds stroke settings, a brush, a thickness and a stroke style, as
 * stored properties. It starts with a white brush and a new stroke style, and the thickness is
 * registered with 0f. A change to any of the three requests a re-render before the base class
 * handles the change.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public abstract class StrokeObjectBase : BrushObjectBase
	{
		public const string STROKE_BRUSH_PROPERTY = "Stroke";
		public const string STROKE_THICKNESS_PROPERTY = "StrokeThickness";
		public const string STROKE_STYLE_PROPERTY = "StrokeStyle";
		public StrokeObjectBase(GraphicsCompositionBase c) : base(c)
		{
			this.AddProperty(STROKE_BRUSH_PROPERTY, typeof(GraphicsBrush));
			this.AddProperty(STROKE_THICKNESS_PROPERTY, (object)0f);
			this.AddProperty(STROKE_STYLE_PROPERTY, typeof(GraphicsStrokeStyle));

			this.StrokeBrush = new GraphicsBrush(c);
			this.StrokeBrush.Color = ColorF.White;
			this.StrokeStyle = new GraphicsStrokeStyle(c);
		}

		[System.ComponentModel.Category("Brush")]
		public float StrokeThickness
		{
			get
			{
				return this.GetPropertySingle(STROKE_THICKNESS_PROPERTY);
			}
			set
			{
				this.SetPropertySingle(STROKE_THICKNESS_PROPERTY, value);
			}
		}

		[System.ComponentModel.Category("Brush")]
		public GraphicsBrush StrokeBrush
		{
			get
			{
				return (GraphicsBrush)(this.GetProperty(STROKE_BRUSH_PROPERTY).Value);
			}
			set
			{
				this.GetProperty(STROKE_BRUSH_PROPERTY).Value = value;
			}
		}

		[System.ComponentModel.Category("Brush")]
		public GraphicsStrokeStyle StrokeStyle
		{
			get
			{
				return (GraphicsStrokeStyle)(this.GetProperty(STROKE_STYLE_PROPERTY).Value);
			}
			set
			{
				this.GetProperty(STROKE_STYLE_PROPERTY).Value = value;
			}
		}

		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			GraphicsProperty p = e.Property;
			// The non-short-circuit | runs all three case-sensitive comparisons, and any match
			// triggers the render invalidation.
			if (Operators.CompareString(p.Name, STROKE_BRUSH_PROPERTY, false) == 0 | Operators.CompareString(p.Name, STROKE_THICKNESS_PROPERTY, false) == 0 | Operators.CompareString(p.Name, STROKE_STYLE_PROPERTY, false) == 0)
			{
				this.Invalidate(InvalidatedType.Render);
			}
			// The base handler runs for every property, stroke-related or not.
			base.OnPropertyChanged(e);
		}
	}
}
