/*
 * Holds the settings shared by text objects as named entries in the property store, with typed
 * accessors over them, and sends Text changes to the virtual SetText and to the data binding while
 * layout-affecting changes go to the virtual ResetText. Outside editing, FormatText expands
 * clock-format patterns and applies case and line effects through a TitleFormatter, raising the
 * static CountdownEnded when an end is reported. A GraphicsClock from the composition drives both
 * periodic reformatting and cursor blinking, and ConfigureClock decides when it is held. Messenger
 * play, replay, pause and stop messages drive the Countdown.
 */
using System;
using System.Runtime.CompilerServices;
using GraphicsEngine.Messaging;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public class TextObjectBase : StrokeObjectBase, IGraphicsFont, IGraphicsInterface
	{
		[AccessedThroughProperty("m_Clock")]
		private GraphicsClock _m_Clock;

		private TitleFormatter m_Format;

		/// <summary>
		/// Counts clock ticks while editing: the cursor blink turns on at tick 15, and at 30 the
		/// count resets and the blink turns off, so one cycle is 30 ticks.
		/// </summary>
		private int m_SelectionClock;

		private const int SELECTION_DURATION = 15;

		public const string TEXT_PROPERTY = "Text";

		public const string FONT_FAMILY_PROPERTY = "FontFamily";

		public const string FONT_SIZE_PROPERTY = "FontSize";

		public const string FONT_WEIGHT_PROPERTY = "FontWeight";

		public const string FONT_STYLE_PROPERTY = "FontStyle";

		public const string FONT_STRETCH_PROPERTY = "FontStretch";

		public const string TEXT_ALIGN_PROPERTY = "TextAlign";

		public const string VERTICAL_ALIGN_PROPERTY = "VerticalAlign";

		public const string TEXT_DECORATIONS_PROPERTY = "TextDecorations";

		public const string TEXT_WORD_WRAPPING_PROPERTY = "TextWordWrapping";

		public const string TEXT_EFFECT_PROPERTY = "TextEffect";

		public const string TEXT_IGNORE_OVERHANG = "IgnoreOverhang";

		public const string TEXT_LINE_SPACING = "LineSpacing";

		public const string TEXT_READING_DIRECTION_PROPERTY = "ReadingDirection";

		public const string TEXT_COUNT_DOWN_PROPERTY = "Countdown";

		public const string TEXT_CLOCK_FORMAT_PROPERTY = "ClockFormat";

		protected bool m_CursorBlink;

		/// <summary>
		/// When true, every clock tick calls SetText(Text) again so time-dependent formatted text
		/// is refreshed.
		/// </summary>
		private bool m_ClockFormattingText;

		/// <summary>
		/// Read only when an object is constructed; null falls back to "Arial", and a later change
		/// leaves existing objects alone.
		/// </summary>
		private static string s_DefaultFontName;

		public static string DefaultFontName
		{
			get
			{
				return s_DefaultFontName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				TextObjectBase.s_DefaultFontName = value;
			}
		}

		/// <summary>
		/// Replacing the clock moves the ClockTick subscription to the new instance; assigning null
		/// unhooks, which is how ConfigureClock and DisposeInternal stop ticks reaching this
		/// object.
		/// </summary>
		public virtual GraphicsClock m_Clock
		{
			get
			{
				return _m_Clock;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				GraphicsClock.ClockTickEventHandler clockTickHandler = m_Clock_FrameTick;
				GraphicsClock clock = _m_Clock;
				if (clock != null)
				{
					clock.ClockTick -= clockTickHandler;
				}

				_m_Clock = value;
				clock = _m_Clock;
				if (clock != null)
				{
					clock.ClockTick += clockTickHandler;
				}
			}
		}

		public bool IgnoreOverhang
		{
			get
			{
				// A missing IgnoreOverhang property reads as false, and the setter then ignores
				// writes.
				return Conversions.ToBoolean(GetProperty(TEXT_IGNORE_OVERHANG)?.Value ?? false);
			}
			set
			{
				if (GetProperty(TEXT_IGNORE_OVERHANG) != null)
				{
					GetProperty(TEXT_IGNORE_OVERHANG).Value = value;
				}
			}
		}

		public float LineSpacing
		{
			get
			{
				return GetPropertySingle(TEXT_LINE_SPACING);
			}
			set
			{
				SetPropertySingle(TEXT_LINE_SPACING, value);
			}
		}

		public GraphicsTextEffect TextEffect
		{
			get
			{
				return (GraphicsTextEffect)Conversions.ToInteger(GetProperty(TEXT_EFFECT_PROPERTY)?.Value ?? "0x0");
			}
			set
			{
				if (GetProperty(TEXT_EFFECT_PROPERTY) != null)
				{
					GetProperty(TEXT_EFFECT_PROPERTY).Value = value;
				}
			}
		}

		public string Text
		{
			get
			{
				// A missing Text property reads as an empty string, and the setter then ignores
				// writes.
				return Conversions.ToString(GetProperty(TEXT_PROPERTY)?.Value ?? "");
			}
			set
			{
				if (GetProperty(TEXT_PROPERTY) != null)
				{
					GetProperty(TEXT_PROPERTY).Value = value;
				}
			}
		}

		public string FontFamily
		{
			get
			{
				return Conversions.ToString(GetProperty(FONT_FAMILY_PROPERTY)?.Value ?? "");
			}
			set
			{
				if (GetProperty(FONT_FAMILY_PROPERTY) != null)
				{
					GetProperty(FONT_FAMILY_PROPERTY).Value = value;
				}
			}
		}

		public float FontSize
		{
			get
			{
				return Conversions.ToSingle(GetProperty(FONT_SIZE_PROPERTY)?.Value ?? "");
			}
			set
			{
				if (GetProperty(FONT_SIZE_PROPERTY) != null)
				{
					GetProperty(FONT_SIZE_PROPERTY).Value = value;
				}
			}
		}

		public GraphicsFontWeight FontWeight
		{
			get
			{
				// Unlike the accessors above, these read and write without a null check and rely
				// on the constructor having added the property.
				return (GraphicsFontWeight)Conversions.ToInteger(GetProperty(FONT_WEIGHT_PROPERTY).Value);
			}
			set
			{
				GetProperty(FONT_WEIGHT_PROPERTY).Value = value;
			}
		}

		public GraphicsFontStyle FontStyle
		{
			get
			{
				return (GraphicsFontStyle)Conversions.ToInteger(GetProperty(FONT_STYLE_PROPERTY).Value);
			}
			set
			{
				GetProperty(FONT_STYLE_PROPERTY).Value = value;
			}
		}

		public GraphicsFontStretch FontStretch
		{
			get
			{
				return (GraphicsFontStretch)Conversions.ToInteger(GetProperty(FONT_STRETCH_PROPERTY).Value);
			}
			set
			{
				GetProperty(FONT_STRETCH_PROPERTY).Value = value;
			}
		}

		public GraphicsTextAlign TextAlign
		{
			get
			{
				return (GraphicsTextAlign)Conversions.ToInteger(GetProperty(TEXT_ALIGN_PROPERTY).Value);
			}
			set
			{
				GetProperty(TEXT_ALIGN_PROPERTY).Value = value;
			}
		}

		public GraphicsVerticalAlign VerticalAlign
		{
			get
			{
				return (GraphicsVerticalAlign)Conversions.ToInteger(GetProperty(VERTICAL_ALIGN_PROPERTY).Value);
			}
			set
			{
				GetProperty(VERTICAL_ALIGN_PROPERTY).Value = value;
			}
		}

		public GraphicsPropertiesList TextDecorations
		{
			get
			{
				// Holds GraphicsTextDecoration entries, rebuilt by FromProperties and searched by
				// get_Decorations.
				return (GraphicsPropertiesList)GetProperty(TEXT_DECORATIONS_PROPERTY).Value;
			}
			set
			{
				GetProperty(TEXT_DECORATIONS_PROPERTY).Value = value;
			}
		}

		public GraphicsCountdown Countdown
		{
			get
			{
				// Yields null when the property is absent or holds something other than a
				// GraphicsCountdown.
				return GetProperty(TEXT_COUNT_DOWN_PROPERTY)?.Value as GraphicsCountdown;
			}
			set
			{
				GetProperty(TEXT_COUNT_DOWN_PROPERTY).Value = value;
			}
		}

		public string ClockFormat
		{
			get
			{
				return GetProperty(TEXT_CLOCK_FORMAT_PROPERTY)?.Value as string;
			}
			set
			{
				GetProperty(TEXT_CLOCK_FORMAT_PROPERTY).Value = value;
			}
		}

		public GraphicsWordWrapping WordWrapping
		{
			get
			{
				return (GraphicsWordWrapping)Conversions.ToInteger(GetProperty(TEXT_WORD_WRAPPING_PROPERTY).Value);
			}
			set
			{
				GetProperty(TEXT_WORD_WRAPPING_PROPERTY).Value = value;
			}
		}

		public GraphicsReadingDirection ReadingDirection
		{
			get
			{
				return (GraphicsReadingDirection)Conversions.ToInteger(GetProperty(TEXT_READING_DIRECTION_PROPERTY).Value);
			}
			set
			{
				GetProperty(TEXT_READING_DIRECTION_PROPERTY).Value = value;
			}
		}

		/// <summary>
		/// The explicit IGraphicsFont members map onto the typed properties; FillColor reads and
		/// writes the color of the Fill brush.
		/// </summary>
		string IGraphicsFont.Name
		{
			get
			{
				return FontFamily;
			}
			set
			{
				FontFamily = value;
			}
		}

		float IGraphicsFont.Size
		{
			get
			{
				return FontSize;
			}
			set
			{
				FontSize = value;
			}
		}

		GraphicsFontStyle IGraphicsFont.Style
		{
			get
			{
				return FontStyle;
			}
			set
			{
				FontStyle = value;
			}
		}

		ColorF IGraphicsFont.FillColor
		{
			get
			{
				return Fill.Color;
			}
			set
			{
				Fill.Color = value;
			}
		}

		GraphicsFontWeight IGraphicsFont.Weight
		{
			get
			{
				return FontWeight;
			}
			set
			{
				FontWeight = value;
			}
		}

		/// <summary>
		/// Static, so a subscriber hears from every text object; the sender is the object and the
		/// argument is its text before formatting.
		/// </summary>
		public static event EventHandler<string> CountdownEnded;

		public TextObjectBase(GraphicsCompositionBase c)
			: base(c)
		{
			m_Clock = null;
			m_Format = new TitleFormatter();
			m_SelectionClock = 0;
			m_CursorBlink = false;
			m_ClockFormattingText = false;
			// Text is added first, then every other setting with its default; Fill is then set to
			// black.
			AddProperty(TEXT_PROPERTY, "请输入文字");
			AddProperty(FONT_FAMILY_PROPERTY, DefaultFontName ?? "Arial");
			AddProperty(FONT_SIZE_PROPERTY, 36f);
			AddProperty(FONT_WEIGHT_PROPERTY, GraphicsFontWeight.Regular);
			AddProperty(FONT_STYLE_PROPERTY, GraphicsFontStyle.Normal);
			AddProperty(FONT_STRETCH_PROPERTY, GraphicsFontStretch.Normal);
			AddProperty(TEXT_ALIGN_PROPERTY, GraphicsTextAlign.Left);
			AddProperty(VERTICAL_ALIGN_PROPERTY, GraphicsVerticalAlign.Top);
			AddProperty(TEXT_DECORATIONS_PROPERTY, new GraphicsPropertiesList());
			AddProperty(TEXT_WORD_WRAPPING_PROPERTY, GraphicsWordWrapping.Wrap);
			AddProperty(TEXT_READING_DIRECTION_PROPERTY, GraphicsReadingDirection.LeftToRight);
			AddProperty(TEXT_EFFECT_PROPERTY, GraphicsTextEffect.None);
			AddProperty(TEXT_IGNORE_OVERHANG, false);
			AddProperty(TEXT_LINE_SPACING, 0f);
			AddProperty(TEXT_COUNT_DOWN_PROPERTY, new GraphicsCountdown());
			AddProperty(TEXT_CLOCK_FORMAT_PROPERTY, "");
			Fill.Color = ColorF.Black;
			CreateData(GraphicsDataFlags.None);
			// Registers a Text data item bound to this object's Text property; SetTextData keeps
			// its value in step.
			m_Data.Add("Text", GraphicsDataType.Text, this, this, "Text");
			// SetText is virtual, so what this does depends on the subclass; in the base class it
			// does nothing.
			SetText(Text);
			// Each of the four handlers below acts only when the message names this object's
			// DeviceId and the device is in design mode.
			Messenger.Default.Register<string>(this, GraphicsMessagerTokens.ReplayAnimationToken, OnRePlayAnimation, false);
			Messenger.Default.Register<string>(this, GraphicsMessagerTokens.PlayAnimationToken, OnPlayAnimation, false);
			Messenger.Default.Register<object[]>(this, GraphicsMessagerTokens.PauseAnimationToken, OnPauseAnimation, false);
			Messenger.Default.Register<object[]>(this, GraphicsMessagerTokens.StopAnimationToken, OnStopAnimation, false);
		}

		private void OnPlayAnimation(string deviceId)
		{
			// A null composition or device counts as not in design mode, so the message is
			// ignored.
			if (!(deviceId != DeviceId) && (m_Composition?.Device?.IsDesignMode).GetValueOrDefault())
			{
				if (Countdown?.CanRun ?? false)
				{
					// Removing before adding leaves exactly one ValueChanged subscription however
					// often play arrives.
					Countdown.ValueChanged -= Countdown_ValueChanged;
					Countdown.ValueChanged += Countdown_ValueChanged;
					Countdown.StartCountdown(this);
				}

				Text = CountdownParam.Oper(Text, GraphicsCountdownState.Playing, 0);
			}
		}

		public void Countdown_ValueChanged(object sender, string e)
		{
			// Countdown values are ignored while editing so they do not overwrite what the user is
			// typing; otherwise Text is set and SetText pushes the value straight to the layout.
			if (!Editing)
			{
				Text = e;
				SetText(e);
			}
		}

		private void OnRePlayAnimation(string deviceId)
		{
			if (!(deviceId != DeviceId) && (m_Composition?.Device?.IsDesignMode).GetValueOrDefault())
			{
				if (Countdown?.CanRun ?? false)
				{
					// Stop then start restarts the countdown rather than resuming it.
					Countdown.StopCountdown(this, true);
					Countdown.StartCountdown(this);
				}

				Text = CountdownParam.Oper(Text, GraphicsCountdownState.Playing, 0);
			}
		}

		private void OnPauseAnimation(object[] args)
		{
			// Messages with fewer than two entries are ignored; a null first entry becomes an
			// empty device id, which matches only an empty DeviceId.
			if (args.Length >= 2)
			{
				string deviceId = ((args[0] != null) ? args[0].ToString() : "");
				bool seekEnd = ((args[1] != null) ? args[1].ToString().ToLower() : null) == "true";
				if (!(deviceId != DeviceId) && (m_Composition?.Device?.IsDesignMode).GetValueOrDefault())
				{
					Countdown?.Pause(this);
					Text = CountdownParam.Oper(Text, GraphicsCountdownState.Paused, 0);
				}
			}
		}

		private void OnStopAnimation(object[] args)
		{
			if (args.Length >= 2)
			{
				string deviceId = ((args[0] != null) ? args[0].ToString() : "");
				bool seekEnd = ((args[1] != null) ? args[1].ToString().ToLower() : null) == "true";
				if (!(deviceId != DeviceId) && (m_Composition?.Device?.IsDesignMode).GetValueOrDefault())
				{
					Countdown?.StopCountdown(this, true);
					Text = CountdownParam.Oper(Text, GraphicsCountdownState.Stopped, 0);
				}
			}
		}

		protected override void DisposeInternal()
		{
			m_Clock = null;
			base.DisposeInternal();
		}

		private void m_Clock_FrameTick(object sender, EventArgs e)
		{
			if (m_ClockFormattingText)
			{
				SetText(Text);
			}

			if (!Editing)
			{
				return;
			}

			// Example: ticks 1 to 14 change nothing, tick 15 shows the cursor, ticks 16 to 29
			// change nothing, tick 30 hides it and restarts the count at 0.
			m_SelectionClock = checked(m_SelectionClock + 1);
			if (m_SelectionClock == SELECTION_DURATION)
			{
				m_CursorBlink = true;
				Invalidate(InvalidatedType.Render);
			}
			else if (m_SelectionClock >= 30)
			{
				m_SelectionClock = 0;
				m_CursorBlink = false;
				Invalidate(InvalidatedType.Render);
			}
		}

		protected string FormatText(string input)
		{
			GraphicsTextEffect textEffect = TextEffect;
			// Formatting runs only outside editing, for non-null input that holds a "{0:" with a
			// "}" or when any effect is set; any other case drops the clock unless editing and
			// returns the input unchanged.
			if (!Editing && input != null && (input.Contains("{0:") && input.Contains("}") || textEffect != 0))
			{
				string unformattedText = input;
				// Keeps a clock with formatting on, so later ticks re-run SetText and the
				// formatted result can change over time.
				ConfigureClock(formattingText: true);
				bool ended = CountdownParam.IsEnd(input);
				// The formatter's end is recorded in IsEndRecord, so it raises CountdownEnded once
				// until a Text change in OnPropertyChanged clears the record.
				if (!ended && !m_Format.IsEndRecord)
				{
					ended = m_Format.IsEnd(input);
					if (ended)
					{
						m_Format.IsEndRecord = true;
					}
				}

				input = m_Format.GetFormattedText(input);
				// Flag test: true when Uppercase is among the set effect bits.
				if (textEffect == (textEffect | GraphicsTextEffect.Uppercase))
				{
					input = input.ToUpper();
				}

				if (textEffect == (textEffect | GraphicsTextEffect.SingleLine))
				{
					// CRLF pairs are replaced before lone CRs so each pair becomes one space, e.g.
					// "a\r\nb" gives "a b".
					input = input.Replace("\r\n", " ");
					input = input.Replace("\r", " ");
				}

				if (ended)
				{
					// The event carries the input as it was before formatting and effects.
					TextObjectBase.CountdownEnded?.Invoke(this, unformattedText);
				}

				return input;
			}

			ConfigureClock(formattingText: false);
			return input;
		}

		protected void ConfigureClock(bool formattingText)
		{
			// While editing or formatting a clock is held, taken from the composition only when
			// none is held yet; otherwise it is released. The flag set last decides whether ticks
			// reformat.
			if (Editing | formattingText)
			{
				if (m_Clock == null)
				{
					m_Clock = m_Composition.GetClock();
				}
			}
			else
			{
				m_Clock = null;
			}

			m_ClockFormattingText = formattingText;
		}

		public virtual void FromProperties(GraphicsTextProperties t)
		{
			FontFamily = t.FontFamily;
			FontSize = t.FontSize;
			FontWeight = t.FontWeight;
			FontStyle = t.FontStyle;
			FontStretch = t.FontStretch;
			TextAlign = t.TextAlign;
			VerticalAlign = t.VerticalAlign;
			WordWrapping = t.WordWrapping;
			ReadingDirection = t.ReadingDirection;
			// Brushes and the stroke style are cloned so this object shares no brush instance with
			// t.
			Fill = (GraphicsBrush)t.FillBrush.Clone();
			StrokeBrush = (GraphicsBrush)t.StrokeBrush.Clone();
			StrokeThickness = t.StrokeThickness;
			StrokeStyle = (GraphicsStrokeStyle)t.StrokeStyle.Clone();
			TextEffect = t.Effect;
			IgnoreOverhang = t.IgnoreOverhang;
			LineSpacing = t.LineSpacing;
			if (!t.Countdown.Equals(default(GraphicsCountdownProperties)))
			{
				// A new countdown is built from the source values rather than keeping the source
				// object; an empty source gives a default countdown.
				Countdown = new GraphicsCountdown(t.Countdown.Duration, t.Countdown.Start, t.Countdown.Reverse, t.Countdown.Format);
			}
			else
			{
				Countdown = new GraphicsCountdown();
			}

			GraphicsPropertiesList textDecorations = TextDecorations;
			// The list is cleared before refilling so it ends up matching t; null Decorations
			// leaves it empty.
			textDecorations.Clear();
			if (t.Decorations == null)
			{
				return;
			}

			GraphicsTextDecorationProperties[] decorations = t.Decorations;
			foreach (GraphicsTextDecorationProperties decorationProperties in decorations)
			{
				GraphicsTextDecoration decoration = new GraphicsTextDecoration();
				decoration.Location = decorationProperties.Location;
				// A null brush or style in the source leaves the decoration's own value untouched.
				if (decorationProperties.FillBrush != null)
				{
					decoration.FillBrush = (GraphicsBrush)decorationProperties.FillBrush.Clone();
				}

				if (decorationProperties.StrokeBrush != null)
				{
					decoration.StrokeBrush = (GraphicsBrush)decorationProperties.StrokeBrush.Clone();
				}

				if (decorationProperties.StrokeStyle != null)
				{
					decoration.StrokeStyle = (GraphicsStrokeStyle)decorationProperties.StrokeStyle.Clone();
				}

				decoration.StrokeThickness = decorationProperties.StrokeThickness;
				textDecorations.Add(decoration);
			}
		}

		public virtual GraphicsTextProperties ToProperties()
		{
			// Width and Height carry the object's current size into the properties used to build a
			// layout.
			GraphicsTextProperties textProperties = new GraphicsTextProperties(FontFamily, FontSize, FontWeight, FontStyle, StrokeBrush, StrokeStyle, StrokeThickness, Fill, Width, Height);
			textProperties.TextAlign = TextAlign;
			textProperties.VerticalAlign = VerticalAlign;
			textProperties.WordWrapping = WordWrapping;
			textProperties.Effect = TextEffect;
			textProperties.IgnoreOverhang = IgnoreOverhang;
			textProperties.LineSpacing = LineSpacing;
			textProperties.ImportDecorations(TextDecorations);
			textProperties.ImportCountdown(Countdown);
			textProperties.ReadingDirection = ReadingDirection;
			// The four countdown values are also stored as a GraphicsCountdownProperties value,
			// the same fields FromProperties reads back into a new GraphicsCountdown.
			textProperties.Countdown = new GraphicsCountdownProperties
			{
				Duration = Countdown.Duration,
				Format = Countdown.Format,
				Reverse = Countdown.Reverse,
				Start = Countdown.Start
			};
			return textProperties;
		}

		/// <summary>
		/// Empty here; a subclass that owns a text layout overrides SetText to push the text and
		/// ResetText to schedule a rebuild.
		/// </summary>
		protected virtual void SetText(string value)
		{
		}

		protected virtual void ResetText()
		{
		}

		protected virtual void SetTextData(string value)
		{
			m_Data.UpdateValue("Text", value);
		}

		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			GraphicsProperty property = e.Property;
			if (Operators.CompareString(property.Name, TEXT_PROPERTY, TextCompare: false) == 0)
			{
				// Clearing the record lets a new text report its end again in FormatText.
				m_Format.IsEndRecord = false;
				SetText(Conversions.ToString(property.Value));
				SetTextData(Conversions.ToString(property.Value));
			}
			else
			{
				switch (property.Name)
				{
					case TEXT_EFFECT_PROPERTY:
					case FONT_FAMILY_PROPERTY:
					case FONT_WEIGHT_PROPERTY:
					case DIMENSIONS_PROPERTY:
					case VERTICAL_ALIGN_PROPERTY:
					case FONT_SIZE_PROPERTY:
					case FONT_STYLE_PROPERTY:
					case TEXT_ALIGN_PROPERTY:
					case TEXT_COUNT_DOWN_PROPERTY:
					case FILL_PROPERTY:
					case STROKE_BRUSH_PROPERTY:
					case STROKE_STYLE_PROPERTY:
					case STROKE_THICKNESS_PROPERTY:
					case TEXT_DECORATIONS_PROPERTY:
					case TEXT_WORD_WRAPPING_PROPERTY:
					case TEXT_READING_DIRECTION_PROPERTY:
						// Each listed change alters layout or drawing, so the subclass is told to
						// rebuild; other properties only reach the base handler below.
						ResetText();
						break;
				}
			}

			base.OnPropertyChanged(e);
		}

		protected virtual void OnProcessTextData(IGraphicsDataItem[] i)
		{
			foreach (IGraphicsDataItem dataItem in i)
			{
				// Matches items named exactly the object's Name plus ".Text", case-sensitive, e.g.
				// "Title.Text" for an object named "Title"; if several match, the last one wins.
				if (Operators.CompareString(dataItem.Name, Name + ".Text", TextCompare: false) == 0)
				{
					Text = dataItem.Value;
				}
			}
		}

		protected override void OnProcessData(IGraphicsDataItem[] i)
		{
			// Text items are applied before the base class processes the same items.
			OnProcessTextData(i);
			base.OnProcessData(i);
		}

		private string[] IGraphicsFont_GetNames()
		{
			// Font names come from the device of the owning composition.
			return m_Composition.Device.GetFontFamilyNames();
		}

		string[] IGraphicsFont.GetNames()
		{
			return IGraphicsFont_GetNames();
		}

		/// <summary>
		/// True when a decoration at location d is in TextDecorations.
		/// </summary>
		public bool get_Decorations(GraphicsTextDecorationLocation d)
		{
			GraphicsPropertiesList textDecorations = TextDecorations;
			if (textDecorations == null)
			{
				return false;
			}
			for (int i = 0; i < textDecorations.Count; i++)
			{
				// Entries that are not GraphicsTextDecoration are skipped; the first decoration at
				// location d ends the search.
				if (textDecorations[i] is GraphicsTextDecoration && ((GraphicsTextDecoration)textDecorations[i]).Location == d)
				{
					return true;
				}
			}
			return false;
		}

		public void set_Decorations(GraphicsTextDecorationLocation d, bool Value)
		{
		}
	}
}
