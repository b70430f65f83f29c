/*
 * Plays a list of animations against a position that a clock advances one frame at a time. The
 * clock's FrameTick handler calls Tick under the lock. Tick renders every animation at the current
 * position, works out the next state from their stop positions, raises the position change and
 * then adds one frame interval. Begin resets the position and starts the animations, and Finish
 * stops them. The clock's RunningChanged event can chain Finish and Begin to loop. Each state
 * change is broadcast through the messenger, and entering Stopped or Holding sets a one-shot flag
 * that CheckEventPending consumes.
 */
using System;
using GraphicsEngine.Messaging;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GraphicsEngine
{
	[GraphicsXMLAttribute("Timeline", true)]
	public class GraphicsTimeline : GraphicsProperties
	{
		public const string ANIMATIONS_PROPERTY = "Animations";
		public delegate void PositionChangedEventHandler(object sender, EventArgs e);
		public event PositionChangedEventHandler PositionChanged;

		/// <summary>
		/// Cached Animations value. OnPropertyChanged refreshes it, and the query methods, Begin
		/// and Finish read it. Tick and the refresh methods read the property itself.
		/// </summary>
		private GraphicsPropertiesList m_Animations;

		/// <summary>
		/// Playback position. Tick renders at it and then adds m_Interval, and Begin, Finish and
		/// the forever-only restart set it back to 0.
		/// </summary>
		private float m_ClockTime;

		// 状态控制变量
		private volatile bool onlyForever;
		/// <summary>
		/// When true, Tick finishes the timeline once every animation has ended, even if some are
		/// marked Forever, instead of restarting them.
		/// </summary>
		private bool ignoreForever;

		// 帧间隔
		private float m_Interval;

		/// <summary>
		/// Position scaled by ten million, refreshed at the start of every Tick; e.g. position 1.5
		/// gives 15000000.
		/// </summary>
		private long m_Timestamp;
		internal Guid m_ID;
		private string Id;

		public float Position
		{
			get
			{
				return m_ClockTime;
			}
		}

		private GraphicsClock _m_Clock;
		public virtual GraphicsClock m_Clock
		{
			get
			{
				return _m_Clock;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Handlers leave the old clock before joining the new one, so a swap never drives
				// the timeline twice or from a stale clock. Removal works because delegates made
				// from the same method on the same instance compare equal. Assigning null only
				// detaches.
				GraphicsClock.FrameTickEventHandler frameTickHandler = m_Clock_FrameTick;
				GraphicsClock.RunningChangedEventHandler runningChangedHandler = m_Clock_RunningChanged;
			
				if ((_m_Clock != null))
				{
					_m_Clock.FrameTick -= frameTickHandler;
					_m_Clock.RunningChanged -= runningChangedHandler;
				}
			
				_m_Clock = value;
			
				if ((_m_Clock != null))
				{
					_m_Clock.FrameTick += frameTickHandler;
					_m_Clock.RunningChanged += runningChangedHandler;
				}
			}
		}



		private GraphicsEventType m_EventType;
		public GraphicsEventType EventType
		{
			get
			{
				return m_EventType;
			}
		}

		private bool m_ClockRestart;
		/// <summary>
		/// When true, the timeline restarts from position 0 each time the clock reports that it is
		/// running.
		/// </summary>
		public bool RestartOnClock
		{
			get
			{
				return m_ClockRestart;
			}
			set
			{
				m_ClockRestart = value;
			}
		}

		private GraphicsTimelineState m_State;
		public GraphicsTimelineState State
		{
			get
			{
				return m_State;
			}
		}

		public bool StoppedOrHolding
		{
			get
			{
				if (m_State == GraphicsTimelineState.Holding | m_State == GraphicsTimelineState.Stopped)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public GraphicsPropertiesList Animations
		{
			get
			{
				return (GraphicsPropertiesList)(GetProperty(ANIMATIONS_PROPERTY).Value);
			}
		}

		public long Timestamp
		{
			get
			{
				return m_Timestamp;
			}
		}

		protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
		{
			// Case-sensitive name match. Only replacing the Animations property refreshes the
			// cache, and the base handler runs for every property.
			if (Operators.CompareString(e.Property.Name, ANIMATIONS_PROPERTY, false) == 0)
			{
				m_Animations = Animations;
			}
			base.OnPropertyChanged(e);
		}

		public GraphicsTimeline(GraphicsClock c, GraphicsEventType e, bool ignoreForever) : base()
		{
			Id = Guid.NewGuid().ToString();
			m_Animations = new GraphicsPropertiesList();
			m_Interval = 1F / 60F;
			//	60 FPS
			m_State = GraphicsTimelineState.None;
			m_EventType = GraphicsEventType.None;
			m_Timestamp = 0;
			m_EventPending = false;
			m_ID = System.Guid.NewGuid();

			// Frame interval is the clock rate's Denominator over Numerator; e.g. 30000/1001 gives
			// about 0.0334. This overrides the 1/60 default and requires a non-null clock.
			m_Interval = (float)((double)c.FPS.Denominator / c.FPS.Numerator);

			// Registered before the clock is attached, because a FrameTick arriving after
			// attachment calls Tick, which reads this property.
			AddProperty(ANIMATIONS_PROPERTY, m_Animations);
			m_Clock = c;
			m_EventType = e;
			this.ignoreForever = ignoreForever;
		}

		protected void SetState(GraphicsTimelineState s)
		{
			// Only a real transition calls OnStateChanged, so repeating the same state sends no
			// message and sets no flag.
			if ((m_State != s))
			{
				m_State = s;
				OnStateChanged();
			}
		}

		protected void OnPositionChanged()
		{
			PositionChangedEventHandler handler = PositionChanged;
			handler?.Invoke(this, System.EventArgs.Empty);

			Messenger.Default.Send(this, GraphicsMessagerTokens.GraphicsTimelinePositionChanged);
		}

		protected void OnStateChanged()
		{
			Messenger.Default.Send(this, GraphicsMessagerTokens.GraphicsTimelineStateChanged);

			if (StoppedOrHolding)
			{
				m_EventPending = true;
			}
		}

		private bool m_EventPending;
		/// <summary>
		/// Reads and clears the flag, so two polls after a single stop return true and then false.
		/// </summary>
		public bool CheckEventPending()
		{
			if (m_EventPending)
			{
				m_EventPending = false;
				return true;
			}
			else
			{
				return false;
			}
		}

		// Find Animation by Property
		public GraphicsAnimation[] Find(GraphicsProperty prop, float pos)
		{
			List<GraphicsAnimation> found = new List<GraphicsAnimation>();
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// Both ends are inclusive: an animation spanning 1 to 3 matches at positions 1, 2
				// and 3.
				if ((animation.CurrentProperty == prop && animation.StartPosition <= pos & animation.StopPosition >= pos))
				{
					found.Add(animation);
				}
			}
			return found.ToArray();
		}

		//Find Next Animation by Property
		public GraphicsAnimation GetNext(GraphicsProperty prop, float pos)
		{
			GraphicsAnimation next = null;
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// Only starts strictly after pos qualify, and the earliest start wins. Because the
				// comparison is strict, a tie keeps the entry that comes earlier in the list.
				// Returns null when nothing qualifies.
				if ((animation.CurrentProperty == prop && animation.StartPosition > pos))
				{
					if ((next == null))
					{
						next = animation;
					}
					else if (animation.StartPosition < next.StartPosition)
					{
						next = animation;
					}
				}
			}
			return next;
		}

		//Find Previous Animation by Property
		public GraphicsAnimation GetPrevious(GraphicsProperty prop, float pos)
		{
			GraphicsAnimation previous = null;
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// Mirrors GetNext: the stop must be strictly before pos, the latest stop wins, and
				// a tie keeps the earlier entry.
				if ((animation.CurrentProperty == prop && animation.StopPosition < pos))
				{
					if ((previous == null))
					{
						previous = animation;
					}
					else if (animation.StopPosition > previous.StopPosition)
					{
						previous = animation;
					}
				}
			}
			return previous;
		}

		// Find Animation by Begin-End Time and Item
		public GraphicsAnimation[] FindAtKeyFrame(GraphicsObject obj, float pos)
		{
			List<GraphicsAnimation> found = new List<GraphicsAnimation>();
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// | binds tighter than &&, so the object must match and either end must equal pos
				// exactly as a float.
				if ((animation.CurrentObject == obj && animation.StartPosition == pos | animation.StopPosition == pos))
				{
					found.Add(animation);
				}
			}
			return found.ToArray();
		}

		// Find Animation by Item
		public GraphicsAnimation[] Find(GraphicsObject obj)
		{
			List<GraphicsAnimation> found = new List<GraphicsAnimation>();
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				if ((animation.CurrentObject == obj))
				{
					found.Add(animation);
				}
			}
			return found.ToArray();
		}

		// Find All KeyFrames
		public float[] GetKeyFrames(GraphicsObject obj, string prop)
		{
			List<float> keyFrames = new List<float>();
			// Position 0 is always included, so the result is never empty.
			keyFrames.Add(0F);
			//	zero-position
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// A null object or a null property name matches everything. Objects are compared
				// by reference here, while the Find overloads use ==.
				if ((((object)obj == null)) || object.ReferenceEquals(animation.CurrentObject, obj))
				{
					if (((prop == null)) || (Operators.CompareString(animation.Property, prop, false) == 0))
					{
						// Duplicates are dropped by exact float equality; e.g. animations 0.5–2
						// and 2–4 give 0, 0.5, 2, 4 after the sort.
						if (!keyFrames.Contains(animation.StartPosition))
						{
							keyFrames.Add(animation.StartPosition);
						}
						if (!keyFrames.Contains(animation.StopPosition))
						{
							keyFrames.Add(animation.StopPosition);
						}
					}
				}
			}
			
			keyFrames.Sort();
			return keyFrames.ToArray();
		}
		
		public float GetDurationByProperty(string prop)
		{
			float duration = 0F;
			
			int lastIndex = m_Animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
				// The result is the largest stop among animations with that property name. It is 0
				// when none match, and stops at or below 0 never count.
				if ((Operators.CompareString(animation.Property, prop, false) == 0)
					&& animation.StopPosition > duration)
				{
					duration = animation.StopPosition;
				}
			}

			return duration;
		}
		
		// Begin
		public void Begin()
		{
			onlyForever = false;
			
			m_ClockTime = 0F;
			// Running is set, and its message sent, before the animations begin. The lock covers
			// only the loop.
			SetState(GraphicsTimelineState.Running);

			lock (m_Lock)
			{
				int lastIndex = m_Animations.Count - 1;
				for (int j = 0; j <= lastIndex; j++)
				{
					((GraphicsAnimation)m_Animations[j]).Begin();
				}
			}
		}

		public void Finish()
		{
			// The lock spans the animation loop and the reset, so a frame tick cannot render
			// between them.
			lock (m_Lock)
			{
				int lastIndex = m_Animations.Count - 1;
				for (int j = 0; j <= lastIndex; j++)
				{
					GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
					animation.Finish();
				}
				SetState(GraphicsTimelineState.Stopped);
				onlyForever = false;
				m_ClockTime = 0F;
			}
		}

		public void Finish2()
		{
			lock (m_Lock)
			{
				int lastIndex = m_Animations.Count - 1;
				for (int j = 0; j <= lastIndex; j++)
				{
					GraphicsAnimation animation = (GraphicsAnimation)m_Animations[j];
					animation.Finish();
				}
				SetState(GraphicsTimelineState.Stopped);
				onlyForever = false;
				m_ClockTime = 0F;
			}
		}

		// Tick
		public void Tick()
		{
			m_Timestamp = (long)Math.Round(m_ClockTime * 10000000);
			// Only a running timeline renders: Stopped and Holding ones keep their frame on screen
			// until Begin or Finish changes the state, and a queued one (None) waits for Begin.
			if (m_State == GraphicsTimelineState.Running)
			{
				GraphicsPropertiesList animations = Animations;
				// The state starts as Stopped. Any animation whose stop is still ahead raises it
				// to Running. An ended, active, non-forever animation makes it Holding only while
				// it is still Stopped.
				GraphicsTimelineState newState = GraphicsTimelineState.Stopped;
				bool hasForever = false; //	if contains forever
				int lastIndex = animations.Count - 1;

				for (int j = 0; j <= lastIndex; j++)
				{
					GraphicsAnimation animation = (GraphicsAnimation)animations[j];
					if (animation.Forever)
					{
						hasForever = true;
						break;
					}
				}
				
				for (int j = 0; j <= lastIndex; j++)
				{
					GraphicsAnimation animation = (GraphicsAnimation)animations[j];
					// In forever-only mode, non-forever animations are neither rendered nor
					// counted.
					if (((!onlyForever)) || animation.Forever)
					{
						animation.Render(this, m_ClockTime);
						// A stop equal to 1000 keeps the timeline Running whatever the position.
						// E.g. at 2.0, an animation stopping at 3 gives Running, while one
						// stopping at 1.5 can give at most Holding.
						if (animation.StopPosition > m_ClockTime | animation.StopPosition == 1000F)
						{
							newState = GraphicsTimelineState.Running;
						}
						else if (!animation.Forever && animation.IsActive() && newState == GraphicsTimelineState.Stopped)
						{
							newState = GraphicsTimelineState.Holding;
						}
					}
				}
				
				if (newState == GraphicsTimelineState.Stopped)
				{
					// The timeline finishes and returns without raising the position change or
					// advancing.
					if (!hasForever | ignoreForever)
					{
						Finish();
						
						
						return;
					}
					else
					{
						// Ended animations are finished, the position restarts at 0, and later
						// ticks render only forever animations. The state stays Running, because a
						// Stopped result is never applied here.
						for (int j = 0; j <= lastIndex; j++)
						{
							GraphicsAnimation animation = (GraphicsAnimation)animations[j];
							if (!animation.Forever)
							{
								animation.Finish();
							}
						}
						
						m_ClockTime = 0F;
						onlyForever = true;
					}
				}
				// Only Holding is applied here. Once the timeline is Holding, later ticks skip all
				// rendering until Begin.
				if ((m_State != newState) && newState == GraphicsTimelineState.Holding)
				{
					SetState(GraphicsTimelineState.Holding);
				}
				OnPositionChanged();
				// E.g. at 60 frames per second the position runs 0, 0.0167, 0.0333, and so on.
				m_ClockTime = m_ClockTime + m_Interval;
			}
		}

		public void RefreshReferences()
		{
			GraphicsPropertiesList animations = Animations;
			int lastIndex = animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				((GraphicsAnimation)animations[j]).RefreshProperty();
			}
		}

		public void RefreshObjectNames()
		{
			GraphicsPropertiesList animations = Animations;
			int lastIndex = animations.Count - 1;
			for (int j = 0; j <= lastIndex; j++)
			{
				((GraphicsAnimation)animations[j]).RefreshObjectName();
			}
		}

		protected override void DisposeInternal()
		{
			// Finish runs first, then clearing the clock unsubscribes both handlers so no tick
			// arrives during base disposal.
			Finish();
			m_Clock = null;
			lock (m_Lock)
			{
				base.DisposeInternal();
			}
		}

		private void m_Clock_FrameTick(object sender, EventArgs e)
		{
			lock (m_Lock)
			{
				// Checked again under the lock, because disposal may have detached the clock after
				// this event was dispatched.
				if ((m_Clock != null))
				{
					Tick();
				}
			}
		}

		// for loop
		private void m_Clock_RunningChanged(object sender, EventArgs e)
		{
			lock (m_Lock)
			{
				// The timeline restarts only when the clock starts running. Finish runs before
				// Begin so every animation is finished before it starts again.
				if ((m_Clock != null) && m_ClockRestart && m_Clock.Running)
				{
					Finish();
					Begin();
				}
			}
		}
	}
}
