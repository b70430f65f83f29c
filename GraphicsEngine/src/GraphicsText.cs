/*
 * Abstract editable text. It holds a string, a selection given as start and length, and an editing
 * flag, and turns keyboard, clipboard and mouse input into changes of that state. Key, command and
 * mouse-down input is ignored unless editing is on. Most edits build a new string, move the caret,
 * assign Text (which calls the OnTextChanged hook) and then raise the TextChanged event
 * themselves; assigning Text from outside calls only the hook. Subclasses supply dimensions, hit
 * testing, vertical movement and the selection and text hooks.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public abstract class GraphicsText : GraphicsBase
	{
		protected GraphicsTextProperties m_Properties;
		private string m_Text;

		private int m_SelectionStart;

		private int m_SelectionLength;

		/// <summary>
		/// Drag anchor: the caret index where the mouse went down.
		/// </summary>
		private int m_InitialPosition;

		private bool m_Editing;

		protected bool m_CursorBlink;
		protected GraphicsDrag m_Drag;

		public delegate void EditingChangedEventHandler(object sender, EventArgs e);

		public delegate void TextChangedEventHandler(object sender, EventArgs e);

		public event TextChangedEventHandler TextChanged;

		public event EditingChangedEventHandler EditingChanged;

		public bool CursorBlink
		{
			get
			{
				return this.m_CursorBlink;
			}
			set
			{
				this.m_CursorBlink = value;
			}
		}

		public bool Editing
		{
			get
			{
				return this.m_Editing;
			}
		}

		public int SelectionStart
		{
			get
			{
				return this.m_SelectionStart;
			}
			set
			{
				if (this.m_SelectionStart != value)
				{
					this.m_SelectionStart = value;
					this.OnSelectionChanged();
				}
			}
		}

		public int SelectionLength
		{
			get
			{
				return this.m_SelectionLength;
			}
			set
			{
				if (this.m_SelectionLength != value)
				{
					this.m_SelectionLength = value;
					this.OnSelectionChanged();
				}
			}
		}

		public string SelectedText
		{
			get
			{
				// The selection must lie inside the text, because Substring throws otherwise.
				return this.m_Text.Substring(this.m_SelectionStart, this.m_SelectionLength);
			}
		}

		public string Text
		{
			get
			{
				return this.m_Text;
			}
			set
			{
				// The Visual Basic comparison treats null and the empty string as equal, so
				// switching between them changes nothing and calls no hook.
				if (Operators.CompareString(this.m_Text, value, false) != 0)
				{
					this.m_Text = value;
					// Only outside editing is a caret at 0 with no selection moved to the end; any
					// other selection is kept even when it now lies out of range.
					if (!this.m_Editing && this.m_SelectionStart == 0 && this.m_SelectionLength == 0)
					{
						this.m_SelectionStart = this.m_Text.Length;
						this.OnSelectionChanged();
					}
					this.OnTextChanged();
				}
			}
		}

		public GraphicsTextProperties Properties
		{
			get
			{
				return this.m_Properties;
			}
		}

		public abstract GraphicsVector2 GetDimensions();

		public GraphicsText(GraphicsTextProperties prop)
		{
			this.m_Text = "";
			this.m_Editing = false;
			this.m_CursorBlink = false;
			this.m_Drag = new GraphicsDrag();
			this.m_Properties = prop;
		}

		/// <summary>
		/// Starting an edit selects all the text without calling OnSelectionChanged; a second call
		/// while already editing leaves the selection as it is.
		/// </summary>
		public virtual void BeginEdit(GraphicsVector2 v)
		{
			if (!this.m_Editing)
			{
				this.m_Editing = true;
				this.m_SelectionStart = 0;
				this.m_SelectionLength = this.m_Text.Length;
			}
		}

		/// <summary>
		/// Calls OnSelectionChanged even when editing was already off. It does not raise
		/// EditingChanged; KeyPress raises that itself on Escape.
		/// </summary>
		public virtual void EndEdit()
		{
			this.m_Editing = false;
			this.OnSelectionChanged();
		}

		/// <summary>
		/// Selection and editing state are copied only when both objects hold the same text, so the
		/// copied indices always match the text they apply to.
		/// </summary>
		public void CopyTo(GraphicsText t)
		{
			if (Operators.CompareString(t.m_Text, this.m_Text, false) == 0)
			{
				t.m_SelectionStart = this.m_SelectionStart;
				t.m_SelectionLength = this.m_SelectionLength;
				t.m_Editing = this.m_Editing;
				t.OnSelectionChanged();
			}
		}

		public void Paste(GraphicsUserInterface u)
		{
			using (GraphicsClipboard graphicsClipboard = GraphicsClipboard.FromClipboard(u))
			{
				string clipboardText = graphicsClipboard.GetText();
				if (!string.IsNullOrEmpty(clipboardText))
				{
					string newText = this.m_Text;
					// A caret past the end, which an outside Text change can leave, is clamped
					// before it is used.
					if (this.m_SelectionStart > newText.Length)
					{
						this.m_SelectionStart = newText.Length;
					}
					if (this.m_SelectionLength > 0)
					{
						newText = this.DeleteSelection(newText);
					}
					// The caret moves before Text is set, as in KeyPress, so the setter leaves it
					// in place.
					newText = newText.Insert(this.m_SelectionStart, clipboardText);
					this.m_SelectionStart = checked(this.m_SelectionStart + clipboardText.Length);
					this.Text = newText;
					this.OnTextChangedEvent();
				}
			}
		}

		public void Copy(GraphicsUserInterface u, bool cut)
		{
			if (this.m_SelectionLength > 0)
			{
				string selectedText = this.SelectedText;
				if (!string.IsNullOrEmpty(selectedText))
				{
					GraphicsClipboard graphicsClipboard = new GraphicsClipboard();
					graphicsClipboard.SetText(selectedText);
					// A failed clipboard write is tried once more. If the second try also fails,
					// the method returns, and a cut then deletes nothing.
					try
					{
						graphicsClipboard.ToClipboard(u);
					}
					catch (Exception)
					{
						try
						{
							graphicsClipboard.ToClipboard(u);
						}
						catch
						{
							return;
						}
					}
				}
				if (cut)
				{
					this.Text = this.DeleteSelection(this.m_Text);
					this.OnTextChangedEvent();
				}
			}
		}

		public void CommandPress(GraphicsUserInterface u, GraphicsCommandKey a)
		{
			if (!this.Editing)
			{
				return;
			}
			switch (a)
			{
				// The arrow keys collapse the selection and move the caret one character, stopping
				// at either end. They bypass the SelectionStart setter, so OnSelectionChanged is
				// not called.
				case GraphicsCommandKey.Left:
					if (this.m_SelectionStart > 0)
					{
						this.m_SelectionStart = checked(this.m_SelectionStart - 1);
					}
					this.m_SelectionLength = 0;
					break;
				case GraphicsCommandKey.Right:
					if (this.m_SelectionStart < this.m_Text.Length)
					{
						this.m_SelectionStart = checked(this.m_SelectionStart + 1);
					}
					this.m_SelectionLength = 0;
					break;
				case GraphicsCommandKey.Up:
					this.MoveUpDown(true);
					break;
				case GraphicsCommandKey.Down:
					this.MoveUpDown(false);
					break;
				case GraphicsCommandKey.Delete:
					// With no selection, Delete selects the one character after the caret and
					// removes it. At the end of the text nothing is removed, but TextChanged is
					// still raised.
					if (this.m_SelectionLength == 0)
					{
						this.m_SelectionLength = 1;
					}
					this.Text = this.DeleteSelection(this.m_Text);
					this.OnTextChangedEvent();
					break;
			}
		}

		public void KeyPress(GraphicsUserInterface u, char key)
		{
			if (!this.Editing)
			{
				return;
			}
			string text = this.m_Text;
			if (this.m_SelectionStart > text.Length)
			{
				this.m_SelectionStart = text.Length;
			}
			switch (key)
			{
				// Ctrl+Y and Ctrl+Z are ignored. The cases below map Ctrl+C, Ctrl+X, Ctrl+V,
				// Ctrl+A and Escape to copy, cut, paste, select all and ending the edit.
				case '\u0019':
				case '\u001A':
					break;
				// Backspace removes the selection, or the character before the caret. At position
				// 0 with no selection it does nothing.
				case '\b':
					if (this.m_SelectionStart > 0 || this.m_SelectionLength > 0)
					{
						this.Text = this.DeleteSelection(text);
						this.OnTextChangedEvent();
					}
					break;
				case '\u0003':
					this.Copy(u, false);
					break;
				case '\u0018':
					this.Copy(u, true);
					break;
				case '\u0016':
					this.Paste(u);
					break;
				case '\u0001':
					this.m_SelectionStart = 0;
					this.m_SelectionLength = text.Length;
					break;
				case '\u001B':
					this.EndEdit();
					EditingChangedEventHandler editingChangedEvent = this.EditingChanged;
					if (editingChangedEvent != null)
					{
						editingChangedEvent(this, EventArgs.Empty);
					}
					break;
				default:
					// Printable characters and Enter replace any selection. Enter inserts CR LF
					// and moves the caret forward by 2.
					if (!char.IsControl(key) || Operators.CompareString(Conversions.ToString(key), "\r", false) == 0)
					{
						string inserted = key.ToString();
						if (Operators.CompareString(Conversions.ToString(key), "\r", false) == 0)
						{
							inserted = "\r\n";
						}
						if (this.m_SelectionLength > 0)
						{
							text = this.DeleteSelection(text);
						}
						text = text.Insert(this.m_SelectionStart, inserted);
						this.m_SelectionStart = checked(this.m_SelectionStart + inserted.Length);
						this.Text = text;
						this.OnTextChangedEvent();
					}
					break;
			}
		}

		/// <summary>
		/// Removes the selection, or with none the character before the caret, and leaves the caret
		/// at the removal point with length 0. A CR LF pair before the caret is removed as one
		/// unit: for "a\r\nb" with the caret at 3, start drops to 2, the pair test at index 1
		/// matches, start becomes 1 and both characters go, giving "ab" with the caret at 1.
		/// </summary>
		public string DeleteSelection(string t)
		{
			int length = this.m_SelectionLength;
			if (length == 0)
			{
				if (this.m_SelectionStart <= 0)
				{
					return t;
				}
				this.m_SelectionStart = checked(this.m_SelectionStart - 1);
				length = 1;
				if (this.m_SelectionStart > 0)
				{
					if (t.Length > this.m_SelectionStart && Operators.CompareString(t.Substring(checked(this.m_SelectionStart - 1), 2), "\r\n", false) == 0)
					{
						this.m_SelectionStart = checked(this.m_SelectionStart - 1);
						length = 2;
					}
					else if (t.Length > checked(this.m_SelectionStart + 1) && Operators.CompareString(t.Substring(this.m_SelectionStart, 2), "\r\n", false) == 0)
					{
						this.m_SelectionStart = checked(this.m_SelectionStart - 1);
					}
				}
			}
			this.m_SelectionLength = 0;
			// A start at or past the end removes nothing, but the length has already been reset to
			// 0.
			if (t.Length > this.m_SelectionStart)
			{
				t = t.Remove(this.m_SelectionStart, length);
			}
			return t;
		}

		/// <summary>
		/// The length is cleared before the SelectionStart setter runs, so the hook sees a
		/// collapsed caret; the hit position also becomes the drag anchor.
		/// </summary>
		public void MouseDown(GraphicsVector2 v)
		{
			if (this.Editing)
			{
				this.m_Drag.Begin(v, false);
				this.m_SelectionLength = 0;
				this.SelectionStart = this.HitTestPosition(v);
				this.m_InitialPosition = this.SelectionStart;
			}
		}

		public void MouseMove(GraphicsVector2 v)
		{
			if (this.m_Drag.Dragging)
			{
				this.m_Drag.Move(v);
				int position = this.HitTestPosition(v);
				// The selection always runs forward from the smaller of anchor and pointer: anchor
				// 5 and pointer 2 give start 2 and length 3.
				if (position < this.m_InitialPosition)
				{
					this.m_SelectionStart = position;
					this.SelectionLength = checked(this.m_InitialPosition - position);
				}
				else
				{
					this.m_SelectionStart = this.m_InitialPosition;
					this.SelectionLength = checked(position - this.m_SelectionStart);
				}
			}
		}

		public void MouseUp()
		{
			if (this.m_Drag.Dragging)
			{
				this.m_Drag.End();
			}
		}

		/// <summary>
		/// The base hit test maps every point to index 0; subclasses that lay out text override it.
		/// </summary>
		protected virtual int HitTestPosition(GraphicsVector2 v)
		{
			return 0;
		}

		public virtual void MoveUpDown(bool up)
		{
		}

		/// <summary>
		/// Sets both values together, calling OnSelectionChanged once and only when something
		/// changed; the range is not checked.
		/// </summary>
		public void SetSelection(int start, int length)
		{
			if (this.m_SelectionLength != length || this.m_SelectionStart != start)
			{
				this.m_SelectionStart = start;
				this.m_SelectionLength = length;
				this.OnSelectionChanged();
			}
		}

		protected virtual void OnTextChanged()
		{
		}

		protected virtual void OnTextChangedEvent()
		{
			TextChangedEventHandler textChangedEvent = this.TextChanged;
			if (textChangedEvent != null)
			{
				textChangedEvent(this, EventArgs.Empty);
			}
		}

		protected virtual void OnSelectionChanged()
		{
		}
	}
}
