/*
 * Wraps a device-created GraphicsText layout as an editable, drawable text block. Property changes
 * and ResetText set m_TextChanged, and the next OnRender builds a fresh layout from the current
 * properties, copies state over from the old one, disposes the old one and resizes the object when
 * AutoSize asks. While Editing, mouse and key input is shifted into local coordinates, forwarded
 * to the layout, and followed by a render request. Typing in the layout flows back into the Text
 * property through the TextChanged handler, and the layout's EditingChanged event ends editing the
 * same way EndEdit does.
 */
using System;
using System.Runtime.CompilerServices;
using GraphicsEngine.Messaging;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("TextBlock", true)]
	public class TextObject : TextObjectBase
	{
		[AccessedThroughProperty("m_Text")]
		private GraphicsText _m_Text;

		/// <summary>
		/// Starts true so the first OnRender builds the layout; OnRender clears it once the rebuild
		/// is done.
		/// </summary>
		private bool m_TextChanged;

		public const string AUTO_SIZE_PROPERTY = "AutoSize";

		/// <summary>
		/// Replacing the layout moves the EditingChanged and TextChanged subscriptions from the old
		/// instance to the new one, so only the current layout can end editing or write back Text;
		/// assigning null just unhooks.
		/// </summary>
		public virtual GraphicsText m_Text
		{
			get
			{
				return _m_Text;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				GraphicsText.EditingChangedEventHandler editingChangedHandler = m_Text_EditingChanged;
				GraphicsText.TextChangedEventHandler textChangedHandler = m_Text_TextChanged;
				GraphicsText layout = _m_Text;
				if (layout != null)
				{
					layout.EditingChanged -= editingChangedHandler;
					layout.TextChanged -= textChangedHandler;
				}

				_m_Text = value;
				layout = _m_Text;
				if (layout != null)
				{
					layout.EditingChanged += editingChangedHandler;
					layout.TextChanged += textChangedHandler;
				}
			}
		}

		public GraphicsAutoSize AutoSize
		{
			get
			{
				return (GraphicsAutoSize)Conversions.ToInteger(GetProperty(AUTO_SIZE_PROPERTY).Value);
			}
			set
			{
				GetProperty(AUTO_SIZE_PROPERTY).Value = value;
			}
		}

		public TextObject(GraphicsCompositionBase c)
			: base(c)
		{
			m_TextChanged = true;
			// Fixed is the default, and under it UpdateTextDimensions never changes Dimensions.
			AddProperty(AUTO_SIZE_PROPERTY, GraphicsAutoSize.Fixed);
		}

		protected override void DisposeInternal()
		{
			if (m_Text != null)
			{
				m_Text.Dispose();
				m_Text = null;
			}

			base.DisposeInternal();
		}

		public override bool InputSupport()
		{
			return true;
		}

		public override void MouseDown(GraphicsVector2 p)
		{
			if (Editing && m_Text != null)
			{
				// The point is moved into the object's own space: a click at (120, 50) on an
				// object at (100, 40) reaches the layout as (20, 10).
				p.X -= X;
				p.Y -= Y;
				m_Text.MouseDown(p);
				Invalidate(InvalidatedType.Render);
			}
		}

		public override void MouseMove(GraphicsVector2 p)
		{
			if (Editing && m_Text != null)
			{
				p.X -= X;
				p.Y -= Y;
				m_Text.MouseMove(p);
				Invalidate(InvalidatedType.Render);
			}
		}

		public override void MouseUp()
		{
			// MouseUp reaches the layout whatever the Editing state; only a null layout is
			// skipped.
			if (m_Text != null)
			{
				m_Text.MouseUp();
			}
		}

		public override void BeginEdit(GraphicsVector2 v)
		{
			base.BeginEdit(v);
			// The clock is requested with formatting off, and SetText then loads the current Text
			// into the layout before the layout's own BeginEdit gets the local point.
			ConfigureClock(formattingText: false);
			SetText(Text);
			if (m_Text != null)
			{
				v.X -= X;
				v.Y -= Y;
				m_Text.BeginEdit(v);
			}

			Invalidate(InvalidatedType.Render);
		}

		public override void EndEdit()
		{
			if (m_Text != null)
			{
				m_Text.EndEdit();
			}

			EndEditInternal();
		}

		/// <summary>
		/// Shared by EndEdit and the layout's EditingChanged event: it leaves editing, schedules a
		/// layout rebuild so formatted text returns on the next render, and keeps the clock with
		/// formatting on so timed text refreshes.
		/// </summary>
		private void EndEditInternal()
		{
			base.EndEdit();
			ResetText();
			Invalidate(InvalidatedType.Render);
			ConfigureClock(formattingText: true);
		}

		private void m_Text_EditingChanged(object sender, EventArgs e)
		{
			EndEditInternal();
		}

		public override void KeyPress(char key)
		{
			if (Editing && m_Text != null)
			{
				m_Text.KeyPress(m_Composition.Device.GetUserInterface(), key);
				Invalidate(InvalidatedType.Render);
			}
		}

		public override void CommandPress(GraphicsCommandKey a)
		{
			if (Editing && m_Text != null)
			{
				m_Text.CommandPress(m_Composition.Device.GetUserInterface(), a);
				Invalidate(InvalidatedType.Render);
			}
		}

		protected override void OnRender(GraphicsContext ctx)
		{
			if (m_TextChanged)
			{
				m_TextChanged = false;
				GraphicsVector dimensions = Dimensions;
				// The old layout is disposed only after CopyTo has read from it; on the first
				// render there is none to copy.
				GraphicsText oldText = m_Text;
				m_Text = CreateText(this);
				m_Text.Text = FormatText(Text);
				if (oldText != null)
				{
					oldText.CopyTo(m_Text);
					oldText.Dispose();
				}

				UpdateTextDimensions();
			}

			// m_CursorBlink is toggled by the base class on clock ticks while editing.
			m_Text.CursorBlink = m_CursorBlink;
			// The surface is cleared to transparent before each draw so earlier glyphs do not
			// remain.
			ctx.Clear(Surface, ColorF.Transparent);
			ctx.BeginRender(Surface);
			ctx.DrawText(m_Text, 0f, 0f);
			ctx.EndRender();
		}

		protected GraphicsText CreateText(TextObjectBase t)
		{
			GraphicsTextProperties graphicsTextProperties = ToProperties();
			graphicsTextProperties.AutoSize = AutoSize;
			return m_Composition.Device.CreateText(graphicsTextProperties);
		}

		protected override void SetText(string value)
		{
			if (m_Text != null)
			{
				value = FormatText(value);
				// Only a changed formatted string updates the layout, so repeated calls from clock
				// ticks with the same result cause no resize or redraw.
				if (Operators.CompareString(value, m_Text.Text, TextCompare: false) != 0)
				{
					m_Text.Text = value;
					UpdateTextDimensions();
					Invalidate(InvalidatedType.Render);
				}
			}
		}

		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			base.OnPropertyChanged(e);
			// AutoSize is copied into the layout's properties only in CreateText, so changing it
			// needs a full rebuild.
			if (Operators.CompareString(e.Property.Name, AUTO_SIZE_PROPERTY, TextCompare: false) == 0)
			{
				ResetText();
			}
		}

		protected override void ResetText()
		{
			m_TextChanged = true;
			Invalidate(InvalidatedType.Render);
		}

		private void m_Text_TextChanged(object sender, EventArgs e)
		{
			// skipEvent keeps this from looping back through OnPropertyChanged into SetText
			// while the user types.
			GetProperty("Text").SetValue(m_Text.Text, null, skipEvent: true);
			UpdateTextDimensions();
		}

		private void UpdateTextDimensions()
		{
			// Only Width, Height and WidthAndHeight resize; other modes such as Fixed return at
			// once, and depth (Z) is always kept. Example: Width mode, text 180 by 40, object 200
			// by 60 gives Dimensions 180 by 60.
			if (m_Text.Properties.AutoSize != GraphicsAutoSize.Width && m_Text.Properties.AutoSize != GraphicsAutoSize.Height && m_Text.Properties.AutoSize != GraphicsAutoSize.WidthAndHeight)
			{
				return;
			}

			GraphicsVector dimensions = Dimensions;
			GraphicsVector2 textDimensions = m_Text.GetDimensions();
			if (m_Text.Properties.AutoSize == GraphicsAutoSize.Width)
			{
				if (textDimensions.X != dimensions.X)
				{
					Dimensions = new GraphicsVector(textDimensions.X, dimensions.Y, dimensions.Z);
				}

				return;
			}

			if (m_Text.Properties.AutoSize == GraphicsAutoSize.Height)
			{
				if (textDimensions.Y != dimensions.Y)
				{
					Dimensions = new GraphicsVector(dimensions.X, textDimensions.Y, dimensions.Z);
				}

				return;
			}

			// Both comparisons are evaluated; Dimensions changes if either axis differs.
			if (m_Text.Properties.AutoSize == GraphicsAutoSize.WidthAndHeight && textDimensions.X != dimensions.X | (textDimensions.Y != dimensions.Y))
			{
				Dimensions = new GraphicsVector(textDimensions.X, textDimensions.Y, dimensions.Z);
			}
		}
	}
}
