/*
 * Runs a scrolling ticker: content is turned into display objects cloned from a template, which
 * wait in a queue and then scroll through an inner layer composition that is drawn onto the
 * ticker's surface. Each clock frame tick calls Tick, which pulls queued objects into the layer
 * while the visible content is shorter than the screen, moves every active object by Speed, and
 * retires any object that has scrolled off. In Replace mode retired objects go back into the queue
 * so the content loops. In Add mode each new data batch is queued once, up to a cap. Direction,
 * Template and Type changes, clock restarts and new text all rebuild the contents through
 * ResetTicker. m_Queue doubles as the lock for every queue change, and the clock handlers also
 * take m_Lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using System.Linq;



namespace GraphicsEngine
{
	[GraphicsXML("Ticker", true)]
	public class TickerObject : TextObjectBase, IGraphicsTicker, IGraphicsInterface
	{

		public const string SPEED_PROPERTY = "Speed";


		public const string DIRECTION_PROPERTY = "Direction";


		public const string TYPE_PROPERTY = "Type";


		public const string TEMPLATE_PROPERTY = "Template";


		/// <summary>
		/// Objects waiting to enter the layer, in display order. Also the lock object for all queue
		/// access, which OnRender and the clock-driven Tick share.
		/// </summary>
		private Queue<GraphicsObject> m_Queue;


		private float m_CurrentPosition;


		private GraphicsClock _m_Clock;

		/// <summary>
		/// True until the first visible tick, which resets the layout once before scrolling begins.
		/// </summary>
		private bool m_FirstTick;


		/// <summary>
		/// Layer holding the objects currently on screen. Its object order is the scroll order, and
		/// the last object is the one new items attach behind.
		/// </summary>
		private GraphicsCompositionLayer m_CompositionRender;


		/// <summary>
		/// Object cloned for every ticker item. Kept in step with the "Template" property through
		/// OnPropertyChanged.
		/// </summary>
		private GraphicsObject m_Template;

		protected override bool GetDefaultLockedValue()
		{
			return false;
		}

		public GraphicsCompositionLayer Composition
		{
			get
			{
				return this.m_CompositionRender;
			}
		}

		public virtual GraphicsClock m_Clock
		{
			get
			{
				return this._m_Clock;
			}
			// Moves the FrameTick and ClockRestart subscriptions from the old clock to the new
			// one. Removal works with fresh delegates because delegates compare equal by target
			// and method. Assigning null detaches the ticker from any clock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				GraphicsClock.FrameTickEventHandler frameTickHandler = new GraphicsClock.FrameTickEventHandler(this.m_Clock_FrameTick);
				GraphicsClock.ClockRestartEventHandler clockRestartHandler = new GraphicsClock.ClockRestartEventHandler(this.m_Clock_ClockRestart);
				GraphicsClock clock = this._m_Clock;
				if (clock != null)
				{
					clock.FrameTick -= frameTickHandler;
					clock.ClockRestart -= clockRestartHandler;
				}
				this._m_Clock = value;
				clock = this._m_Clock;
				if (clock != null)
				{
					clock.FrameTick += frameTickHandler;
					clock.ClockRestart += clockRestartHandler;
				}
			}
		}


		public GraphicsObject Template
		{
			get
			{
				return (GraphicsObject)this.GetProperty("Template").Value;
			}
			set
			{
				this.GetProperty("Template").Value = value;
			}
		}


		public float Speed
		{
			get
			{
				return this.GetPropertySingle("Speed");
			}
			set
			{
				this.SetPropertySingle("Speed", value);
			}
		}


		public GraphicsTickerDirection Direction
		{
			get
			{
				// The stored value is converted to an integer before the cast, so the enum may be
				// stored boxed as either the enum or a number.
				return (GraphicsTickerDirection)Conversions.ToInteger(this.GetProperty("Direction").Value);
			}
			set
			{
				this.GetProperty("Direction").Value = value;
			}
		}


		public GraphicsTickerType Type
		{
			get
			{
				return (GraphicsTickerType)Conversions.ToInteger(this.GetProperty("Type").Value);
			}
			set
			{
				this.GetProperty("Type").Value = value;
			}
		}

		/// <summary>
		/// Builds the objects for one data batch. A non-text template (for example a layer) becomes
		/// one clone: stored data is applied first, then the incoming data, so incoming values win.
		/// A text template yields one or more text objects cut from its text, or from the batch's
		/// text item when data is given.
		/// </summary>
		private GraphicsObject[] CreateTemplate(IGraphicsDataItem[] data)
		{
			if (!(this.m_Template is TextObject))
			{
				GraphicsObject graphicsObject = (GraphicsObject)this.m_Template.Clone();
				this.ApplyDataToLayer(graphicsObject, this.m_Data.GetItems());
				this.ApplyDataToLayer(graphicsObject, data);
				return new GraphicsObject[]
				{
					graphicsObject
				};
			}
			string szData = ((TextObject)this.m_Template).Text;
			if (data != null)
			{
				szData = this.GetTextData(data);
			}
			return this.CreateObjectsFromText(szData);
		}

		/// <summary>
		/// Cuts the text into pieces and makes one formatted clone of the text template per piece.
		/// Vertical tickers get one piece per line; horizontal tickers get pieces of at most
		/// MAX_TEXT_PER_OBJECT_X characters.
		/// </summary>
		private GraphicsObject[] CreateObjectsFromText(string szData)
		{
			List<GraphicsObject> list = new List<GraphicsObject>();
			string[] array = null;
			switch (this.Direction)
			{
			case GraphicsTickerDirection.Top:
			case GraphicsTickerDirection.Bottom:
				array = this.SplitTextVertical(szData);
				break;
			default:
				array = this.SplitTextHorizontal(szData, MAX_TEXT_PER_OBJECT_X, true);
				break;
			}
			for (int i = 0; i < array.Length; i++)
			{
				string s = array[i];
				TextObject textObject = (TextObject)this.m_Template.Clone();
				// Formatting copies the ticker's properties onto the clone, so the text is set
				// afterwards to keep the piece's own text.
				this.FormatTextObject(textObject);
				textObject.Text = s;
				list.Add(textObject);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns one entry per line, with blank lines replaced by a single space so each line
		/// still yields a text object with content.
		/// </summary>
		private string[] SplitTextVertical(string s)
		{
			List<string> list = new List<string>();
			using (StringReader stringReader = new StringReader(s))
			{
				for (string text = stringReader.ReadLine(); text != null; text = stringReader.ReadLine())
				{
					if (Operators.CompareString(text, "", false) == 0)
					{
						list.Add(" ");
					}
					else
					{
						list.Add(text);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Breaks at the last space within each maxLength window, or hard-cuts at maxLength when
		/// there is none. Example: "aaaa bbbb" with maxLength 6 checks "aaaa b", breaks at index 4,
		/// and gives "aaaa" and " bbbb". With includeSpace, the space is kept at the start of the
		/// remainder.
		/// </summary>
		private string[] SplitTextHorizontal(string s, int maxLength, bool includeSpace = true)
		{
			List<string> list = new List<string>();
			while (s.Length > maxLength)
			{
				string text = s.Substring(0, maxLength);
				int lastSpace = text.LastIndexOf(" ");
				// A space at index 0 is not used as a break, since that would produce an empty
				// piece.
				if (lastSpace > 0)
				{
					text = s.Substring(0, lastSpace);
					s = ((!includeSpace) ? s.Substring(checked(lastSpace + 1)) : s.Substring(lastSpace));
				}
				else
				{
					s = s.Substring(maxLength);
				}
				list.Add(text);
			}
			list.Add(s);
			return list.ToArray();
		}

		/// <summary>
		/// Reads this ticker's own text item, which is named after the ticker followed by ".Text".
		/// </summary>
		private string GetTextData(IGraphicsDataItem[] data)
		{
			return this.GetTextData(this.Name + ".Text", data, true);
		}

		/// <summary>
		/// Returns the value of the first item whose name matches exactly (case-sensitive), or null
		/// when nothing matches or data is null. With directionFormat, a trailing line break
		/// (vertical) or a space (horizontal) is added so consecutive items stay separated.
		/// </summary>
		private string GetTextData(string szName, IGraphicsDataItem[] data, bool directionFormat)
		{
			if (data != null)
			{
				foreach (IGraphicsDataItem graphicsDataItem in data)
				{
					if (Operators.CompareString(graphicsDataItem.Name, szName, false) == 0)
					{
						if (!directionFormat)
						{
							return graphicsDataItem.Value;
						}
						switch (this.Direction)
						{
						case GraphicsTickerDirection.Top:
						case GraphicsTickerDirection.Bottom:
							return graphicsDataItem.Value + "\r\n";
						default:
							return graphicsDataItem.Value + " ";
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only LayerObject templates are filled. Each child text object takes
		/// "&lt;ticker&gt;.&lt;child&gt;.Text", and each child image whose bitmap is a
		/// GraphicsBitmapSource takes "&lt;ticker&gt;.&lt;child&gt;.Source". Children with no
		/// matching item keep their current values.
		/// </summary>
		private void ApplyDataToLayer(GraphicsObject o, IGraphicsDataItem[] data)
		{
			if (data != null && o is LayerObject)
			{
				GraphicsObject[] objects = ((LayerObject)o).Composition.Objects;
				for (int i = 0; i < objects.Length; i++)
				{
					GraphicsObject graphicsObject = objects[i];
					if (graphicsObject is TextObject)
					{
						TextObject textObject = (TextObject)graphicsObject;
						string textData = this.GetTextData(this.Name + "." + textObject.Name + ".Text", data, false);
						if (textData != null)
						{
							textObject.Text = textData;
						}
					}
					else if (graphicsObject is ImageObject)
					{
						ImageObject imageObject = (ImageObject)graphicsObject;
						GraphicsBitmapSource graphicsBitmapSource = (GraphicsBitmapSource)imageObject.Bitmap;
						if (graphicsBitmapSource != null)
						{
							for (int j = 0; j < data.Length; j++)
							{
								IGraphicsDataItem graphicsDataItem = data[j];
								if (Operators.CompareString(graphicsDataItem.Name, this.Name + "." + imageObject.Name + ".Source", false) == 0)
								{
									graphicsBitmapSource.Source = graphicsDataItem.Value;
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives a text object the ticker's appearance, then sizes it for the scroll axis. Vertical
		/// pieces wrap within the ticker's width and grow in height. Horizontal pieces stay on one
		/// line at the ticker's height and grow in width, so their length along the scroll axis
		/// comes from the text.
		/// </summary>
		private void FormatTextObject(TextObject t)
		{
			GraphicsTickerDirection direction = this.Direction;
			t.FromProperties(this.ToProperties());
			switch (direction)
			{
			case GraphicsTickerDirection.Top:
			case GraphicsTickerDirection.Bottom:
				t.AutoSize = GraphicsAutoSize.Height;
				t.WordWrapping = GraphicsWordWrapping.Wrap;
				t.TextEffect &= ~GraphicsTextEffect.SingleLine;
				t.Width = this.Width;
				break;
			default:
				t.AutoSize = GraphicsAutoSize.Width;
				t.WordWrapping = GraphicsWordWrapping.NoWrap;
				t.TextEffect |= GraphicsTextEffect.SingleLine;
				t.Height = this.Height;
				break;
			}
		}

		protected override void CreateSurface()
		{
			// The render target is rebuilt only when missing or when its size no longer matches
			// the layer.
			if (this.m_Surface == null || this.m_Surface.Size != this.m_CompositionRender.Size)
			{
				this.m_CompositionRender.UpdateRenderTarget(ref this.m_Surface);
			}
		}

		/// <summary>
		/// The order matters here. The clock must exist for the subscriptions, the layer must exist
		/// before the template text object is created inside it, and the data items and Text
		/// property are derived from that template last.
		/// </summary>
		public TickerObject(GraphicsCompositionBase c) : base(c)
		{
			this.m_Queue = new Queue<GraphicsObject>();
			this.m_CurrentPosition = 0f;
			this.m_FirstTick = true;
			this.m_Template = null;
			this.AddProperty("Speed", 1f);
			this.AddProperty("Direction", GraphicsTickerDirection.Left);
			this.AddProperty("Type", GraphicsTickerType.Replace);
			this.m_Clock = this.m_Composition.GetClock();
			this.m_CompositionRender = new GraphicsCompositionLayer(c);
			this.m_CompositionRender.AlwaysCreateRenderTarget = true;
			this.m_CompositionRender.SetOwner(this);
			// The layer is sized to the ticker's rounded width and height; OnPropertyChanged keeps
			// it in step when the dimensions change.
			this.m_CompositionRender.Resize(new GraphicsSize((int)Math.Round(this.Width), (int)Math.Round(this.Height)), new int?(c.Aspect));
			this.m_Template = new TextObject(this.m_CompositionRender);
			this.AddProperty("Template", this.m_Template);
			this.UpdateDataItems();
			this.UpdateTextPropertyFromTemplate();
		}

		/// <summary>
		/// Rebuilds the data items the template exposes. A text template exposes one Text item. A
		/// layer template exposes "&lt;child&gt;.Text" for each text child and
		/// "&lt;child&gt;.Source" for each image child with a bitmap source. Any other template
		/// exposes nothing.
		/// </summary>
		private void UpdateDataItems()
		{
			this.m_Data.Clear();
			GraphicsObject template = this.m_Template;
			if (template == null)
			{
				return;
			}
			if (template is TextObject)
			{
				TextObject t = (TextObject)template;
				((GraphicsDataItemImpl)this.m_Data.Add(TEXT_PROPERTY, GraphicsDataType.Text, this, null, t.Text)).AddInterface(this);
				return;
			}
			if (!(template is LayerObject))
			{
				return;
			}
			GraphicsObject[] objects = ((LayerObject)template).Composition.Objects;
			for (int i = 0; i < objects.Length; i++)
			{
				GraphicsObject graphicsObject = objects[i];
				if (graphicsObject is TextObject)
				{
					TextObject textObject = (TextObject)graphicsObject;
					((GraphicsDataItemImpl)this.m_Data.Add(textObject.Name + ".Text", GraphicsDataType.Text, textObject, null, textObject.Text)).AddInterface(this);
				}
				else if (graphicsObject is ImageObject)
				{
					ImageObject imageObject = (ImageObject)graphicsObject;
					GraphicsBitmapSource graphicsBitmapSource = (GraphicsBitmapSource)imageObject.Bitmap;
					if (graphicsBitmapSource != null)
					{
						((GraphicsDataItemImpl)this.m_Data.Add(imageObject.Name + ".Source", GraphicsDataType.Image, null, null, graphicsBitmapSource.Source)).AddInterface(this);
					}
				}
			}
		}

		/// <summary>
		/// Copies the template's text into the Text property and makes it the default value.
		/// </summary>
		private void UpdateTextPropertyFromTemplate()
		{
			if (this.m_Template != null && this.m_Template is TextObject)
			{
				TextObject textObject = (TextObject)this.m_Template;
				GraphicsProperty property = this.GetProperty(TEXT_PROPERTY);
				property.SetValue(textObject.Text, null, true);
				property.SetAsDefault();
			}
		}

		/// <summary>
		/// Goes the other way from UpdateTextPropertyFromTemplate: the Text property's value is
		/// written into the text template.
		/// </summary>
		private void UpdateTemplateFromTextProperty()
		{
			if (this.m_Template != null && this.m_Template is TextObject)
			{
				TextObject t = (TextObject)this.m_Template;
				GraphicsProperty property = this.GetProperty(TEXT_PROPERTY);
				t.Text = Conversions.ToString(property.Value);
			}
		}

		/// <summary>
		/// Writes the current stored data back into the template, so later clones start from the
		/// latest values.
		/// </summary>
		private void UpdateTemplateFromCurrentData()
		{
			if (this.m_Template != null)
			{
				if (this.m_Template is TextObject)
				{
					((TextObject)this.m_Template).Text = this.GetTextData(this.m_Data.GetItems());
					return;
				}
				this.ApplyDataToLayer(this.m_Template, this.m_Data.GetItems());
			}
		}

		/// <summary>
		/// Objects held by the Template property belong to the inner layer, not to the ticker's
		/// owner composition.
		/// </summary>
		protected override GraphicsCompositionBase GetCompositionForProperty(GraphicsProperty p)
		{
			if (Operators.CompareString(p.Name, "Template", false) == 0)
			{
				return this.m_CompositionRender;
			}
			return base.GetCompositionForProperty(p);
		}

		protected override void OnProcessTextData(IGraphicsDataItem[] i)
		{
			this.UpdateData(i);
		}

		/// <summary>
		/// In Add mode a batch is queued only while the clock runs and fewer than MAXIMUM_QUEUED
		/// objects are active or waiting; otherwise it is not shown. Replace mode discards
		/// everything and rebuilds from the batch. In both modes the template and Text property
		/// then take the stored data.
		/// </summary>
		protected void UpdateData(IGraphicsDataItem[] itm)
		{
			if (this.Type == GraphicsTickerType.Add)
			{
				int activeAndQueuedCount = this.GetActiveAndQueuedCount();
				if (this.m_Clock.Running && activeAndQueuedCount < MAXIMUM_QUEUED)
				{
					this.QueueObjects(this.CreateTemplate(itm));
				}
			}
			else
			{
				this.UpdateDataReplace(itm);
			}
			this.UpdateTemplateFromCurrentData();
			this.UpdateTextPropertyFromTemplate();
		}

		private int GetActiveAndQueuedCount()
		{
			return checked(this.GetActiveCount() + this.GetQueuedCount());
		}

		private int GetQueuedCount()
		{
			if (this.m_Queue != null)
			{
				return this.m_Queue.Count;
			}
			return 0;
		}

		private int GetActiveCount()
		{
			if (this.m_CompositionRender != null)
			{
				return this.m_CompositionRender.Count;
			}
			return 0;
		}

		/// <summary>
		/// Returns the first on-screen object, otherwise the head of the queue, otherwise null.
		/// </summary>
		private GraphicsObject GetFirstObject()
		{
			lock (this.m_Queue)
			{
				GraphicsCompositionLayer compositionRender = this.m_CompositionRender;
				if (compositionRender != null && compositionRender.Count > 0)
				{
					return compositionRender.Objects[0];
				}
				if (this.m_Queue.Count > 0)
				{
					return this.m_Queue.ToArray()[0];
				}
			}
			return null;
		}

		private void UpdateDataReplace(IGraphicsDataItem[] itm)
		{
			this.ResetTicker(true, itm);
		}

		/// <summary>
		/// Renders the queue head when it is marked for rendering. Tick will not take an object in
		/// that state, so this step is what releases it. The inner layer is drawn afterwards.
		/// </summary>
		protected override void OnRender(GraphicsContext ctx)
		{
			lock (this.m_Queue)
			{
				if (this.m_Queue.Count > 0)
				{
					GraphicsObject graphicsObject = this.m_Queue.Peek();
					if (graphicsObject.Invalidated == InvalidatedType.Render)
					{
						graphicsObject.Render(ctx);
					}
				}
			}
			if (this.m_CompositionRender != null)
			{
				this.m_CompositionRender.Render();
			}
		}

		/// <summary>
		/// Sums how much of each active object lies along the scroll axis, skipping non-positive
		/// values. For Left, an object at X=-30 with Width 100 counts 70, and an object at X 0 or
		/// more counts its full width even if it has not yet entered. This lets Tick stop pulling
		/// objects once enough content lies ahead.
		/// </summary>
		private float GetActiveLength(float screenLength)
		{
			float result = 0f;
			GraphicsTickerDirection direction = this.Direction;
			GraphicsObject[] array = this.m_CompositionRender.Objects;
			checked
			{
				if (array != null)
				{
					float visibleLength = 0f;
					for (int i = 0; i < array.Length; i++)
					{
						GraphicsObject graphicsObject = array[i];
						switch (direction)
						{
						case GraphicsTickerDirection.Right:
							if (graphicsObject.X <= 0f)
							{
								visibleLength = graphicsObject.Width;
							}
							else if (graphicsObject.X < screenLength)
							{
								visibleLength = graphicsObject.X;
							}
							break;
						case GraphicsTickerDirection.Top:
							visibleLength = ((graphicsObject.Y < 0f) ? (graphicsObject.Y + graphicsObject.Height) : graphicsObject.Height);
							break;
						case GraphicsTickerDirection.Bottom:
							if (graphicsObject.Y <= 0f)
							{
								visibleLength = graphicsObject.Height;
							}
							else if (graphicsObject.Y < screenLength)
							{
								visibleLength = graphicsObject.Y;
							}
							break;
						default:
							if (graphicsObject.X >= 0f)
							{
								visibleLength = graphicsObject.Width;
							}
							else
							{
								visibleLength = graphicsObject.X + graphicsObject.Width;
							}
							break;
						}
						if (visibleLength > 0f)
						{
							result += visibleLength;
						}
					}
				}
				return result;
			}
		}

		private float GetScreenLength()
		{
			return this.GetObjectLength(this);
		}

		private float GetObjectLength(GraphicsObject o)
		{
			GraphicsTickerDirection direction = this.Direction;
			switch (direction)
			{
			case GraphicsTickerDirection.Top:
			case GraphicsTickerDirection.Bottom:
				return o.Height;
			default:
				return o.Width;
			}
		}

		/// <summary>
		/// Returns the trailing edge of an object in the travel direction, where the next object
		/// should attach. For Left this is the right edge (X+Width); for Right it is the left edge
		/// (X).
		/// </summary>
		private float GetObjectLastPosition(GraphicsObject o)
		{
			switch (this.Direction)
			{
			case GraphicsTickerDirection.Right:
				return o.X;
			case GraphicsTickerDirection.Top:
				return checked(o.Y + o.Height);
			case GraphicsTickerDirection.Bottom:
				return o.Y;
			default:
				return checked(o.X + o.Width);
			}
		}

		/// <summary>
		/// Uses the trailing edge of the newest active object, or 0 when the layer is empty.
		/// </summary>
		private float GetLastPosition()
		{
			GraphicsObject[] objects = this.m_CompositionRender.Objects;
			if (objects != null && objects.Length > 0)
			{
				return this.GetObjectLastPosition(objects[objects.Length - 1]);
			}
			return 0f;
		}

		/// <summary>
		/// Re-formats every queued and active text object, so a new direction or size applies, and
		/// takes every active object out of the layer. With clearObjects, queued objects are
		/// disposed and the queue emptied. Otherwise the queue is rebuilt with the active objects
		/// first, then the previously queued ones, keeping their order. Replace mode then refills
		/// an empty queue from the template and the given data.
		/// </summary>
		protected void ResetTicker(bool clearObjects, IGraphicsDataItem[] data = null)
		{
			if (this.m_CompositionRender != null)
			{
				// Monitor locks are re-entrant, so ClearQueue and QueueObjects can lock m_Queue
				// again inside this block.
				lock (this.m_Queue)
				{
					GraphicsObject[] queued = this.m_Queue.ToArray();
					GraphicsObject[] shown;
					for (int i = 0; i < queued.Length; i++)
					{
						GraphicsObject graphicsObject = queued[i];
						if (graphicsObject is TextObject)
						{
							this.FormatTextObject((TextObject)graphicsObject);
						}
					}
					shown = this.m_CompositionRender.Objects;
					for (int j = 0; j < shown.Length; j++)
					{
						GraphicsObject graphicsObject = shown[j];
						if (graphicsObject is TextObject)
						{
							this.FormatTextObject((TextObject)graphicsObject);
						}
						if (clearObjects)
						{
							this.m_CompositionRender.Remove(graphicsObject, false, true);
						}
						else
						{
							this.m_CompositionRender.Remove(graphicsObject, true, true);
						}
					}
					if (clearObjects)
					{
						this.ClearQueue();
					}
					else
					{
						this.m_Queue.Clear();
						for (int k = 0; k < shown.Length; k++)
						{
							GraphicsObject item = shown[k];
							this.m_Queue.Enqueue(item);
						}
						for (int l = 0; l < queued.Length; l++)
						{
							GraphicsObject item = queued[l];
							this.m_Queue.Enqueue(item);
						}
					}
					if (this.Type == GraphicsTickerType.Replace && this.m_Queue.Count == 0)
					{
						this.QueueObjects(this.CreateTemplate(data));
					}
				}
			}
		}

		/// <summary>
		/// After the base text reset, the objects are re-formatted and sent back to the queue
		/// without being discarded.
		/// </summary>
		protected override void ResetText()
		{
			base.ResetText();
			this.ResetTicker(false, null);
		}

		private bool IsReplace()
		{
			return this.m_CompositionRender != null && this.Type == GraphicsTickerType.Replace;
		}

		private void QueueObject(GraphicsObject value)
		{
			lock (this.m_Queue)
			{
				this.m_Queue.Enqueue(value);
			}
		}

		private void QueueObjects(GraphicsObject[] value)
		{
			lock (this.m_Queue)
			{
				for (int i = 0; i < value.Length; i++)
				{
					GraphicsObject item = value[i];
					this.m_Queue.Enqueue(item);
				}
			}
		}

		/// <summary>
		/// Places an object so it touches the given trailing edge. For Right and Bottom the
		/// object's own size is subtracted, because those directions attach on the object's far
		/// side.
		/// </summary>
		private void SetObjectPosition(GraphicsObject o, float pos)
		{
			switch (this.Direction)
			{
			case GraphicsTickerDirection.Right:
				o.X = pos - o.Width;
				o.Y = 0f;
				break;
			case GraphicsTickerDirection.Top:
				o.Y = pos;
				o.X = 0f;
				break;
			case GraphicsTickerDirection.Bottom:
				o.Y = pos - o.Height;
				o.X = 0f;
				break;
			default:
				o.X = pos;
				o.Y = 0f;
				break;
			}
		}

		/// <summary>
		/// Places an object just outside the entry edge: past the right or bottom edge for Left and
		/// Top, and a full object length before 0 for Right and Bottom.
		/// </summary>
		private void SetObjectPositionOffscreen(GraphicsObject o, float screenLength)
		{
			switch (this.Direction)
			{
			case GraphicsTickerDirection.Right:
				o.X = -o.Width;
				o.Y = 0f;
				break;
			case GraphicsTickerDirection.Top:
				o.Y = screenLength;
				o.X = 0f;
				break;
			case GraphicsTickerDirection.Bottom:
				o.Y = -o.Height;
				o.X = 0f;
				break;
			default:
				o.X = screenLength;
				o.Y = 0f;
				break;
			}
		}

		/// <summary>
		/// An object is finished once it has passed fully beyond the exit edge. For Left and Top,
		/// that is when its trailing edge drops below 0.
		/// </summary>
		private bool IsObjectPositionCompleted(GraphicsObject o, float screenLength)
		{
			switch (this.Direction)
			{
			case GraphicsTickerDirection.Right:
				if (o.X > screenLength)
				{
					return true;
				}
				break;
			case GraphicsTickerDirection.Bottom:
				if (o.Y > screenLength)
				{
					return true;
				}
				break;
			default:
				if (this.GetObjectLastPosition(o) < 0f)
				{
					return true;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Runs once per clock frame while visible. First it fills the layer from the queue until
		/// the visible length exceeds the screen, then it moves every active object by Speed, then
		/// it retires the objects that have left. At Speed 1, each tick moves each object one unit.
		/// </summary>
		protected void Tick()
		{
			checked
			{
				if (this.Visible)
				{
					if (this.m_FirstTick)
					{
						// Moves anything already on screen back into the queue so that the first
						// frame lays out from scratch.
						this.ResetTicker(false, null);
						this.m_FirstTick = false;
					}
					float screenLength = this.GetScreenLength();
					float activeLength = this.GetActiveLength(screenLength);
					while (activeLength <= screenLength)
					{
						GraphicsObject graphicsObject = null;
						lock (this.m_Queue)
						{
							if (this.m_Queue.Count > 0)
							{
								graphicsObject = this.m_Queue.Peek();
								// An object still waiting to be rendered stays queued. The ticker
								// asks for a render, which lets OnRender draw it, and filling
								// stops for this frame.
								if (graphicsObject.Invalidated == InvalidatedType.Render)
								{
									this.Invalidate(InvalidatedType.Render);
									break;
								}
								graphicsObject = this.m_Queue.Dequeue();
							}
						}
						if (graphicsObject == null)
						{
							break;
						}
						activeLength += this.GetObjectLength(graphicsObject);
						float lastPosition = this.GetLastPosition();
						// When the newest object's trailing edge is already on screen, the new
						// object enters from offscreen. When that edge is still outside the
						// screen, the new object attaches directly behind it. An empty layer gives
						// 0, so the first object enters from offscreen.
						if (lastPosition >= 0f && lastPosition <= screenLength)
						{
							this.SetObjectPositionOffscreen(graphicsObject, screenLength);
						}
						else
						{
							this.SetObjectPosition(graphicsObject, lastPosition);
						}
						this.m_CompositionRender.Add(graphicsObject, true);
					}
					GraphicsObject[] objects = this.m_CompositionRender.Objects;
					if (objects.Length != 0)
					{
						GraphicsTickerDirection direction = this.Direction;
						if (objects != null)
						{
							for (int i = 0; i < objects.Length; i++)
							{
								GraphicsObject graphicsObject = objects[i];
								switch (direction)
								{
								case GraphicsTickerDirection.Top:
									graphicsObject.Y = graphicsObject.Y - this.Speed;
									break;
								case GraphicsTickerDirection.Bottom:
									graphicsObject.Y = graphicsObject.Y + this.Speed;
									break;
								default:
									graphicsObject.X = graphicsObject.X - this.Speed;
									break;
								case GraphicsTickerDirection.Right:
									graphicsObject.X = graphicsObject.X + this.Speed;
									break;
								}
							}
							for (int j = 0; j < objects.Length; j++)
							{
								GraphicsObject graphicsObject = objects[j];
								// Replace mode sends a finished object back to the end of the
								// queue so the content cycles. Add mode removes it without
								// requeueing, so each item scrolls once.
								if (this.IsObjectPositionCompleted(graphicsObject, screenLength))
								{
									if (this.Type == GraphicsTickerType.Replace)
									{
										this.m_CompositionRender.Remove(graphicsObject, true, true);
										lock (this.m_Queue)
										{
											this.m_Queue.Enqueue(graphicsObject);
										}
									}
									else
									{
										this.m_CompositionRender.Remove(graphicsObject, false, true);
									}
								}
							}
						}
						this.Invalidate(InvalidatedType.Render);
					}
				}
			}
		}

		/// <summary>
		/// Ticks run under m_Lock, which serializes them with restarts and disposal. The null check
		/// skips a tick that arrives after the clock has been detached.
		/// </summary>
		private void m_Clock_FrameTick(object sender, EventArgs e)
		{
			lock (this.m_Lock)
			{
				if (this.m_Clock != null)
				{
					this.Tick();
				}
			}
		}

		/// <summary>
		/// On restart, a Replace ticker is cleared and rebuilt from its template. Any other type
		/// moves its objects into the queue and then disposes all of them, leaving the ticker
		/// empty.
		/// </summary>
		private void m_Clock_ClockRestart(object sender, EventArgs e)
		{
			lock (this.m_Lock)
			{
				if (this.m_Clock != null)
				{
					if (!this.IsReplace())
					{
						this.ResetTicker(false, null);
						this.ClearQueue();
					}
					else
					{
						this.ResetTicker(true, null);
					}
				}
			}
		}

		/// <summary>
		/// New text goes into the template first. The ticker is then rebuilt from it (in Replace
		/// mode the queue is refilled), and the Text property is marked as default.
		/// </summary>
		protected override void SetTextData(string value)
		{
			base.SetTextData(value);
			this.UpdateTemplateFromTextProperty();
			this.UpdateDataReplace(null);
			this.GetProperty(TEXT_PROPERTY).SetAsDefault();
		}

		/// <summary>
		/// Setting text through this path has no effect; the ticker takes its text through
		/// SetTextData.
		/// </summary>
		protected override void SetText(string value)
		{
		}

		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			GraphicsProperty property = e.Property;
			// A size change resizes the inner layer to the rounded dimensions with the owner's
			// aspect, keeping the layer matched to the ticker.
			if (Operators.CompareString(property.Name, DIMENSIONS_PROPERTY, false) == 0)
			{
				this.m_CompositionRender.Resize(checked(new GraphicsSize((int)Math.Round(this.Width), (int)Math.Round(this.Height))), new int?(this.OwnerComposition.Aspect));
			}
			else if (Operators.CompareString(property.Name, "Direction", false) == 0)
			{
				this.ResetTicker(true, null);
			}
			else if (Operators.CompareString(property.Name, "Template", false) == 0)
			{
				// A new template is adopted only if it is a different object. The Text property
				// and data items are then derived from it, and the old contents are cleared.
				if (RuntimeHelpers.GetObjectValue(property.Value) != this.m_Template)
				{
					this.m_Template = (GraphicsObject)property.Value;
					this.UpdateTextPropertyFromTemplate();
					this.UpdateDataItems();
					this.ResetTicker(true, null);
				}
			}
			else if (Operators.CompareString(property.Name, "Type", false) == 0 && Operators.ConditionalCompareObjectEqual(property.Value, GraphicsTickerType.Replace, false))
			{
				// Switching Type to Replace rebuilds the contents at once.
				this.UpdateDataReplace(null);
			}
			base.OnPropertyChanged(e);
		}

		protected override void DisposeInternal()
		{
			// Detaching the clock before taking the lock stops new ticks from being subscribed. A
			// tick already waiting on m_Lock sees a null clock and does nothing.
			this.m_Clock = null;
			lock (this.m_Lock)
			{
				base.DisposeInternal();
				if (this.m_CompositionRender != null)
				{
					this.m_CompositionRender.Dispose();
					this.m_CompositionRender = null;
				}
				if (this.m_Queue != null)
				{
					this.ClearQueue();
				}
			}
		}

		/// <summary>
		/// Disposes each waiting object as it leaves the queue.
		/// </summary>
		private void ClearQueue()
		{
			lock (this.m_Queue)
			{
				while (this.m_Queue.Count > 0)
				{
					this.m_Queue.Dequeue().Dispose();
				}
			}
		}


		/// <summary>
		/// Cap on active plus queued objects in Add mode; UpdateData does not queue a batch once
		/// the cap is reached.
		/// </summary>
		public const int MAXIMUM_QUEUED = 50;


		/// <summary>
		/// Longest piece, in characters, that horizontal text is cut into.
		/// </summary>
		public const int MAX_TEXT_PER_OBJECT_X = 100;


		public const int MAX_TEXT_PER_OBJECT_Y = 500;
	}
}
