/*
 * Holds text-layout settings as public fields and fills its decoration and countdown entries from
 * live decoration and countdown objects. Import methods build new property objects field by field
 * and assign them in one step, so the previous Decorations array or Countdown object is replaced
 * rather than edited. GetActualTextAlign reads TextAlign together with ReadingDirection to give
 * the alignment a renderer should use.
 */
using System.Collections.Generic;

namespace GraphicsEngine
{
	public class GraphicsTextPropertiesBase
	{
		public string FontFamily;

		public float FontSize;

		public GraphicsFontWeight FontWeight;

		public GraphicsFontStyle FontStyle;

		public GraphicsFontStretch FontStretch;

		public GraphicsTextAlign TextAlign;

		public GraphicsVerticalAlign VerticalAlign;

		public float Width;

		public float Height;

		public float Depth;

		public GraphicsWordWrapping WordWrapping;

		public GraphicsReadingDirection ReadingDirection;

		public GraphicsAutoSize AutoSize;

		public GraphicsTextEffect Effect;

		public GraphicsTextDecorationProperties[] Decorations;

		public GraphicsCountdownProperties Countdown;

		public float LineSpacing;

		/// <summary>
		/// Only these three get explicit defaults; every other field keeps its language default, so
		/// Decorations and Countdown stay null until an import method runs.
		/// </summary>
		public GraphicsTextPropertiesBase()
		{
			this.FontStretch = GraphicsFontStretch.Normal;
			this.TextAlign = GraphicsTextAlign.Left;
			this.VerticalAlign = GraphicsVerticalAlign.Top;
		}

		/// <summary>
		/// Always replaces Decorations, giving an empty array for a null list. Fill brushes are not
		/// copied, and every item must be a GraphicsTextDecoration or the cast throws.
		/// </summary>
		public void ImportDecorations(GraphicsPropertiesList p)
		{
			List<GraphicsTextDecorationProperties> list = new List<GraphicsTextDecorationProperties>();
			if (p != null)
			{
				// With Count 0, lastIndex is -1 and the loop body never runs, giving an empty
				// array.
				int lastIndex = checked(p.Count - 1);
				for (int i = 0; i <= lastIndex; i++)
				{
					// The cast happens before anything is added, so a wrong item type throws with
					// Decorations left as it was.
					GraphicsTextDecoration decoration = (GraphicsTextDecoration)p[i];
					GraphicsTextDecorationProperties item = new GraphicsTextDecorationProperties();
					item.Location = decoration.Location;
					item.StrokeBrush = decoration.StrokeBrush;
					item.StrokeStyle = decoration.StrokeStyle;
					item.StrokeThickness = decoration.StrokeThickness;
					list.Add(item);
				}
			}
			this.Decorations = list.ToArray();
		}

		/// <summary>
		/// c must not be null.
		/// </summary>
		public void ImportCountdown(GraphicsCountdown c)
		{
			// Each call replaces Countdown with a new object.
			GraphicsCountdownProperties countdown = new GraphicsCountdownProperties();
			countdown.Duration = c.Duration;
			countdown.Start = c.Start;
			countdown.Reverse = c.Reverse;
			countdown.Format = c.Format;
			this.Countdown = countdown;
		}

		/// <summary>
		/// In right-to-left reading Left and Right swap; other alignments are unchanged.
		/// </summary>
		public GraphicsTextAlign GetActualTextAlign()
		{
			GraphicsTextAlign result = this.TextAlign;
			if (this.ReadingDirection == GraphicsReadingDirection.RightToLeft)
			{
				switch (result)
				{
					case GraphicsTextAlign.Left:
						result = GraphicsTextAlign.Right;
						break;
					case GraphicsTextAlign.Right:
						result = GraphicsTextAlign.Left;
						break;
				}
			}
			return result;
		}
	}
}
