/*
 * Loads one animated title through a factory and device that every instance in the process shares,
 * drives its playback, page commands and countdowns, and exposes its editable element properties
 * to a host callback as JSON. CreateAnimation and CreateInstance open the instance and report its
 * size and audio to the host, which returns a shared texture handle. They also hook audio
 * callbacks on video objects and on the composition audio, then start background threads for video
 * thumbnails and resource extraction. EnumProperty waits for those threads, walks the object tree
 * into m_elements and m_propertySet, and SetProperty edits that set and pushes dirty entries onto
 * the live objects. Most public operations serialize on m_lock, and a pipe signal server can
 * switch render mode or trigger a reload. CreateD2DFactory must run before any title is created,
 * and EnumProperty must run before SetProperty has any effect.
 */
using D2DEngine;
using GraphicsEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace NortaRix.GTTitleRender
{
	public class GTTitle : IDisposable
	{
		/// <summary>
		/// Factory shared by every title and set once by CreateD2DFactory; while it is null, every
		/// attempt to open a title returns false.
		/// </summary>
		private static D2DEngine.D2DFactory gFactory = null;

		/// <summary>
		/// Device created from the shared factory; it is only created when it does not exist yet.
		/// </summary>
		private static GraphicsEngine.GraphicsDevice gDevice = null;

		/// <summary>
		/// Identifier passed back on every host callback so the host can tell titles apart.
		/// </summary>
		private int m_id = 0;

		private IGtTitleRenderCallback m_callback = null;

		private GraphicsEngine.GraphicsInstance? m_instance = null;

		private GraphicsEngine.GraphicsComposition? m_composition = null;

		/// <summary>
		/// Video objects still waiting for a thumbnail; creation fills it and GenThumbnailLoop
		/// drains it on a background thread.
		/// </summary>
		private Queue m_videoObjects = null;

		/// <summary>
		/// The audio delegates are created once in the constructor and kept in fields, so the same
		/// instances stay referenced for the title's lifetime after they are registered with each
		/// media object.
		/// </summary>
		private GraphicsEngine.MediaObject.AudioFormatCallBackHandler? m_OnAudioFormatDelegate = null;

		private GraphicsEngine.MediaObject.AudioFrameCallBackHandler? m_OnAudioFrameDelegate = null;

		/// <summary>
		/// Guards the public operations; the timeline-completed handler, the render-type handler
		/// and the worker threads run without it, but a reload takes it through CreateInstance.
		/// </summary>
		private object m_lock = new object();

		/// <summary>
		/// Read by GenThumbnailLoop before each dequeue; setting it to true stops the loop after
		/// the video it is currently processing.
		/// </summary>
		private bool m_stopGenThumbnail = false;

		private Thread? m_thumbnailThread = null;

		private Thread? m_extractResourceThread = null;

		/// <summary>
		/// Handle returned by the host from OnAnimationCreated; zero means no shared destination is
		/// attached to the instance.
		/// </summary>
		private IntPtr m_sharedTextureHandle = IntPtr.Zero;

		private GTD3D9SharedDestination? m_sharedDestination = null;

		private string? m_pipeName = null;

		private GraphicsEngine.SignalGTTitleServer? m_signalGTTitleServer = null;

		/// <summary>
		/// Maps a video file name, without its directory, to the path of its first-frame PNG;
		/// WalkThroughtProperties reads it for Video elements.
		/// </summary>
		private Dictionary<string, String>? m_videoSourceThumbnails = null;

		/// <summary>
		/// Selects whether CreateAnimation opens m_animationFile or m_titleStream.
		/// </summary>
		private bool m_fromFile = false;

		/// <summary>
		/// Objects found by the property walk, searched by name when changes are pushed; while it
		/// is empty, EnumProperty walks again and SetProperty does nothing.
		/// </summary>
		private List<GraphicsEngine.GraphicsObject> m_elements = new List<GraphicsEngine.GraphicsObject>();

		/// <summary>
		/// One entry per editable element, with every value held as a string; EnumProperty
		/// serializes it and SetProperty edits it in place.
		/// </summary>
		private List<GTAnimationProperty> m_propertySet = new List<GTAnimationProperty>();

		/// <summary>
		/// Dirty flag per element name, set by SetProperty and cleared when a forced update pushes
		/// that element.
		/// </summary>
		private Dictionary<String, bool> m_propUpdateCache = new Dictionary<String, bool>();

		/// <summary>
		/// Maps resource source values to extracted absolute paths; ExtractResources fills it on
		/// its own thread.
		/// </summary>
		private Dictionary<String, String> m_cacheResources = new Dictionary<String, String>();

		/// <summary>
		/// Marked volatile because EnableLoop writes it without taking the lock.
		/// </summary>
		private volatile bool m_enableLoop = false;

		/// <summary>
		/// Starts as Paused; Start, Resume and Reset set Running and Pause sets Paused, and
		/// SendCommand branches on this value.
		/// </summary>
		private GTAnimationState m_currentState = GTAnimationState.Paused;

		/// <summary>
		/// Event of the storyboard most recently begun; Composition_TimelinesCompleted reads it to
		/// choose the follow-up action and the command id it reports.
		/// </summary>
		private GraphicsEngine.GraphicsEventItem? m_currentEvent = null;

		private String? m_animationFile = null;

		/// <summary>
		/// Caller's stream, stored without copying; Dispose and CreateInstance dispose it, so the
		/// caller must not reuse it.
		/// </summary>
		private System.IO.MemoryStream? m_titleStream = null;

		public IGtTitleRenderCallback? Callback
		{
			get { return m_callback; }
			set { m_callback = value; }
		}

		/// <summary>
		/// The private constructor binds the audio delegates to this instance; the public
		/// constructor chains to it and then stores the id.
		/// </summary>
		private GTTitle()
		{
			m_OnAudioFormatDelegate = new GraphicsEngine.MediaObject.AudioFormatCallBackHandler(this.OnAudioFormat);
			m_OnAudioFrameDelegate = new GraphicsEngine.MediaObject.AudioFrameCallBackHandler(this.OnAudioFrame);
		}
		public GTTitle(int id)
			: this()
		{
			m_id = id;
		}

		/// <summary>
		/// Static and idempotent: it returns at once when the factory exists. The factory is built
		/// with a rational of 30 over 1, and the device is created on the calling thread; a device
		/// failure or an exception is only logged, so callers learn of it when opening fails.
		/// </summary>
		public static void CreateD2DFactory()
		{
			if (gFactory != null)
			{
				return;
			}

			try
			{
				Trace.WriteLine("CreateD2DFactory begin");
				gFactory = new GTTitleFactory(new GraphicsRational(30, 1));

				if (gDevice != null)
				{
					return;
				}

				Trace.WriteLine("create title device at thread:" + Thread.CurrentThread.ManagedThreadId.ToString());
				GraphicsEngine.OpenResult result = new GraphicsEngine.OpenResult();
				gDevice = gFactory.CreateDevice(result);
				if (!result.IsOK)
				{
					Trace.WriteLine("create title device faild,form sdk error:" + result.Message);
				}
				Trace.WriteLine("CreateD2DFactory end");
			}
			catch (Exception e)
			{
				GTTitle.Log("create title device faild,from c++ error:" + e.Message);
			}
		}

		static private void Log(string msg)
		{
			Trace.WriteLine(msg);
		}

		/// <summary>
		/// Native audio frames are forwarded to the host only while a callback is set and the
		/// signal server is not in render mode. The string source id is reduced to an int with
		/// GetHashCode, so the host receives a hash rather than the name.
		/// </summary>
		private void OnAudioFrame(string id, IntPtr buffer, int bufferLength, int samples, IntPtr ptr)
		{
			if (m_callback != null && !GetRenderType())
			{
				m_callback.OnAudioFrame(id.GetHashCode(), buffer, samples);
				return;
			}
		}

		/// <summary>
		/// Same filter as OnAudioFrame: the format is forwarded only when a callback exists and
		/// GetRenderType is false, again keyed by the hashed id.
		/// </summary>
		private void OnAudioFormat(string id, int samplerate, int channels, int format, IntPtr ptr)
		{
			if (m_callback != null && !GetRenderType())
			{
				m_callback.OnAudioFormat(id.GetHashCode(), samplerate, channels, format);
			}
		}

		/// <summary>
		/// Returns false without touching state when the file does not exist; otherwise it records
		/// the path and lets CreateAnimation open it under the lock.
		/// </summary>
		public bool CreateAnimationFromFile(String animationFile)
		{
			lock (m_lock)
			{
				if (!System.IO.File.Exists(animationFile))
				{
					return false;
				}
				m_fromFile = true;
				m_animationFile = animationFile;
				return CreateAnimation();
			}
		}

		/// <summary>
		/// Only a MemoryStream is accepted; any other non-null stream returns false. The stream
		/// becomes owned by this title and is disposed with it.
		/// </summary>
		public bool CreateAnimationFromData(System.IO.Stream data)
		{
			lock (m_lock)
			{
				if (data == null)
				{
					return false;
				}

				m_fromFile = false;
				System.IO.MemoryStream? stream = data as System.IO.MemoryStream;
				if (stream != null)
				{
					m_titleStream = stream;
					return CreateAnimation();
				}

				return false;
			}
		}

		/// <summary>
		/// Returns the factory's IsOK flag; ins can still be non-null when opening fails, so
		/// callers should check the return value before using it.
		/// </summary>
		private bool TryCreateGraphicsInstance(String file, GraphicsEngine.OpenResult or, out GraphicsEngine.GraphicsInstance? ins)
		{
			ins = null;
			if (gFactory == null)
			{
				return false;
			}

			ins = gFactory.OpenInstance(file, or);
			return or.IsOK;
		}

		/// <summary>
		/// Stream counterpart of the file overload, with the same rule that the result flag, not
		/// ins, signals success.
		/// </summary>
		private bool TryCreateGraphicsInstance(System.IO.MemoryStream stream, GraphicsEngine.OpenResult or, out GraphicsEngine.GraphicsInstance? ins)
		{
			ins = null;
			if (gFactory == null)
			{
				return false;
			}

			ins = gFactory.OpenInstance(stream, or);
			return or.IsOK;
		}

		/// <summary>
		/// Runs under m_lock from the two public creators. It opens the instance, tells the host
		/// its size and audio, wires storyboard and audio callbacks, starts the worker threads and
		/// attaches the shared destination. It returns true while those threads may still be
		/// running; EnumProperty joins them later.
		/// </summary>
		private bool CreateAnimation()
		{
			// Set before any early return so Composition_TimelinesCompleted and Reset always have
			// an event to read, even before Start runs.
			m_currentEvent = new GraphicsEventItem(GraphicsEventType.None, "");

			if (gFactory == null)
			{
				return false;
			}

			GraphicsEngine.OpenResult or = new GraphicsEngine.OpenResult();
			// The source chosen here was recorded just before by CreateAnimationFromFile or
			// CreateAnimationFromData.
			this.m_instance = m_fromFile ? gFactory.OpenInstance(m_animationFile, or) : gFactory.OpenInstance(m_titleStream, or);
			if (!or.IsOK)
			{
				Log("Open title faild,error :" + or.Message);
				return false;
			}

			if (this.m_instance == null)
			{
				return false;
			}

			this.m_composition = this.m_instance.Composition;

			if (m_callback != null)
			{
				// The host answers with a shared texture handle; a zero answer means no shared
				// destination is attached below.
				m_sharedTextureHandle = m_callback.OnAnimationCreated(m_id, this.m_instance.Size.Width, this.m_instance.Size.Height, 0, m_composition.IsHasAudio, true, System.IntPtr.Zero);
			}

			GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
			if (storyboards != null && storyboards.Length > 0)
			{
				// The completion handler is subscribed only when the composition has storyboards,
				// because only storyboards raise timeline completion here.
				m_composition.TimelinesCompleted += new GraphicsComposition.TimelinesCompletedEventHandler(Composition_TimelinesCompleted);
			}

			this.m_videoObjects = new Queue();
			GraphicsEngine.GraphicsObject[] allObjects = this.m_composition.GetAllObjects();
			// Tickers are paused so they do not scroll before Start. Video objects are queued for
			// thumbnails and get both audio callbacks; other object types are left alone.
			foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
			{
				GraphicsEngine.TickerObject? ticker = graphicsObject as GraphicsEngine.TickerObject;
				if (ticker != null)
				{
					ticker.m_Clock.Pause();
					continue;
				}

				GraphicsEngine.VideoObject? video = graphicsObject as GraphicsEngine.VideoObject;
				if (video != null)
				{
					this.m_videoObjects.Enqueue(video);
					video.SetAudioFormatCallBack(this.m_OnAudioFormatDelegate, IntPtr.Zero);
					video.SetAudioFrameCallBack(this.m_OnAudioFrameDelegate, IntPtr.Zero);
				}
			}
			// Composition-level audio gets the same callbacks as the video objects, so its format
			// and frames reach the host through the same render-type filter.
			if (m_composition.Audio != null)
			{
				m_composition.Audio.SetAudioFormatCallBack(this.m_OnAudioFormatDelegate, IntPtr.Zero);
				m_composition.Audio.SetAudioFrameCallBack(this.m_OnAudioFrameDelegate, IntPtr.Zero);
			}

			// The thumbnail thread starts only when at least one video exists, so
			// m_videoSourceThumbnails can stay null for titles without video.
			if (this.m_videoObjects.Count > 0)
			{
				m_stopGenThumbnail = false;
				m_thumbnailThread = new Thread(this.GenThumbnailLoop)
				{
					IsBackground = true
				};
				m_thumbnailThread.Start();
			}

			if (m_sharedTextureHandle != IntPtr.Zero)
			{
				// The destination renders into the host's shared texture and reports through the
				// same callback.
				m_sharedDestination = new GTD3D9SharedDestination(m_composition.Device, m_sharedTextureHandle, null);
				m_sharedDestination.SetCallback(m_callback);
				this.m_instance.AddDestination(m_sharedDestination);
			}

			// The extraction thread is not marked as background, so the process waits for it to
			// finish before it can exit.
			m_extractResourceThread = new Thread(this.ExtractResources);
			m_extractResourceThread.Start();
			return true;
		}

		/// <summary>
		/// Reload path used by OnReloadZip. It tears down the current instance, destination, stream
		/// and walked properties, then repeats the CreateAnimation steps from a file. Finally it
		/// hands the new instance and handle to the signal server.
		/// </summary>
		private bool CreateInstance(String file)
		{
			lock (m_lock)
			{
				if(m_instance != null)
				{
					// The destination is detached before the instance is disposed, matching the
					// order used in Dispose.
					m_instance.RemoveDestination(m_sharedDestination);
					m_instance.Dispose();
					m_instance = null;
				}
				m_composition?.Dispose();
				// The stop flag is raised before Join so the old thumbnail loop exits after its
				// current video instead of draining the whole queue.
				m_stopGenThumbnail = true;
				m_thumbnailThread?.Join();
				m_videoObjects?.Clear();
				m_sharedDestination?.Dispose();
				m_titleStream?.Dispose();
				// Clearing m_elements makes the next EnumProperty walk the new composition instead
				// of reusing the old elements.
				m_elements.Clear();
				m_propertySet.Clear();

				GraphicsEngine.OpenResult or = new GraphicsEngine.OpenResult();
				this.m_instance = gFactory.OpenInstance(file, or);
				if (!or.IsOK)
				{
					Log("Open title faild,error :" + or.Message);
					return false;
				}

				if (this.m_instance == null)
				{
					return false;
				}

				this.m_composition = this.m_instance.Composition;

				if (m_callback != null)
				{
					m_sharedTextureHandle = m_callback.OnAnimationCreated(m_id, this.m_instance.Size.Width, this.m_instance.Size.Height, 0, m_composition.IsHasAudio, true, System.IntPtr.Zero);
					// After announcing the new size, the host receives an all-zero audio format
					// before the new media objects report their own formats.
					m_callback.OnAudioFormat(0, 0, 0, 0);
				}

				GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
				if (storyboards != null && storyboards.Length > 0)
				{
					m_composition.TimelinesCompleted += new GraphicsComposition.TimelinesCompletedEventHandler(Composition_TimelinesCompleted);
				}

				this.m_videoObjects = new Queue();
				GraphicsEngine.GraphicsObject[] allObjects = this.m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					GraphicsEngine.TickerObject? ticker = graphicsObject as GraphicsEngine.TickerObject;
					if (ticker != null)
					{
						ticker.m_Clock.Pause();
						continue;
					}

					GraphicsEngine.VideoObject? video = graphicsObject as GraphicsEngine.VideoObject;
					if (video != null)
					{
						this.m_videoObjects.Enqueue(video);
						video.SetAudioFormatCallBack(this.m_OnAudioFormatDelegate, IntPtr.Zero);
						video.SetAudioFrameCallBack(this.m_OnAudioFrameDelegate, IntPtr.Zero);
					}
				}
				if (m_composition.Audio != null)
				{
					m_composition.Audio.SetAudioFormatCallBack(this.m_OnAudioFormatDelegate, IntPtr.Zero);
					m_composition.Audio.SetAudioFrameCallBack(this.m_OnAudioFrameDelegate, IntPtr.Zero);
				}

				if (this.m_videoObjects.Count > 0)
				{
					m_stopGenThumbnail = false;
					m_thumbnailThread = new Thread(this.GenThumbnailLoop)
					{
						IsBackground = true
					};
					m_thumbnailThread.Start();
				}

				if (m_sharedTextureHandle != IntPtr.Zero)
				{
					m_sharedDestination = new GTD3D9SharedDestination(m_composition.Device, m_sharedTextureHandle, null);
					m_sharedDestination.SetCallback(m_callback);
					this.m_instance.AddDestination(m_sharedDestination);
				}

				m_extractResourceThread = new Thread(this.ExtractResources);
				m_extractResourceThread.Start();



				// The server receives the new instance and shared handle, sends the handle to its
				// peer, and is then asked to delete the zip that was just loaded.
				if(m_signalGTTitleServer != null)
				{
					m_signalGTTitleServer.Instance = m_instance;
					m_signalGTTitleServer.SharedHandle = m_sharedTextureHandle;
					m_signalGTTitleServer.SendSharedHandle();
					m_signalGTTitleServer.DeleteFile(file);
				}

				return true;
			}
		}
		/// <summary>
		/// Thread body that fills m_cacheResources from the instance's packaged resources. It reads
		/// m_instance without the lock, and EnumProperty joins this thread so the walk sees a
		/// complete cache.
		/// </summary>
		private void ExtractResources(Object? obj)
		{
			if (gFactory == null)
			{
				return;
			}

			if (m_instance == null)
			{
				return;
			}

			GraphicsEngine.ResourceHelper.ExtractResource(gFactory, this.m_instance, m_cacheResources);
		}
		/// <summary>
		/// Makes every object visible again, since a TransitionIn command sent while paused hides
		/// them. It then begins the TransitionIn storyboard when storyboards exist, rewinds and
		/// replays clock and media, reports Running and asks the instance to redraw.
		/// </summary>
		public void Start()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				m_currentState = GTAnimationState.Running;

				GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					graphicsObject.Visible = true;
				}

				m_currentEvent = new GraphicsEngine.GraphicsEventItem(GraphicsEventType.TransitionIn, "");
				GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
				if (storyboards != null && storyboards.Length > 0)
				{					
					// m_currentEvent is set to TransitionIn just above, so the later completion
					// handler and Reset both see TransitionIn.
					m_composition.BeginStoryboard(m_currentEvent, false);
				}

				m_composition.GetClock().Replay();

				m_composition.GetClock().ReplayMedia();

				if (m_callback != null)
				{
					m_callback.OnAnimationStateChanged(m_id, GTAnimationState.Running);
				}

				if (m_instance != null)
				{
					m_instance.Invalidate();
				}
			}
		}

		/// <summary>
		/// Ends any storyboard and pauses clock and media. Engine exceptions are only traced, so
		/// the state change, the event reset and the host notification still happen.
		/// </summary>
		public void Pause()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				try
				{
					m_currentState = GTAnimationState.Paused;

					GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
					if (storyboards != null && storyboards.Length > 0)
					{
						m_composition.EndStoryboard(true);
					}

					m_composition.GetClock()?.Pause();

					m_composition.GetClock()?.PauseMedia();
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}


				// Resetting the event to None means a later Reset begins the None storyboard, and
				// a completion after this point ends storyboards instead of starting Continuous.
				m_currentEvent = new GraphicsEngine.GraphicsEventItem(GraphicsEventType.None, "");

				if (m_callback != null)
				{
					// The host is told Complete, not Paused, while m_currentState holds Paused.
					m_callback?.OnAnimationStateChanged(m_id, GTAnimationState.Complete);
				}
			}
		}

		/// <summary>
		/// Uses Play rather than Replay, so clock and media continue from their current position;
		/// storyboards and visibility are left as they were.
		/// </summary>
		public void Resume()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				m_currentState = GTAnimationState.Running;
				m_composition.GetClock().Play();
				m_composition.GetClock().PlayMedia();


				if (m_callback != null)
				{
					m_callback.OnAnimationStateChanged(m_id, GTAnimationState.Running);
				}
			}
		}

		/// <summary>
		/// Ends any running storyboard, then pauses each ticker and puts it back at its start.
		/// m_currentState, the main clock and the host are not touched.
		/// </summary>
		public void Stop()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
				if (storyboards != null && storyboards.Length > 0)
				{
					m_composition.EndStoryboard(true);
				}

				GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					GraphicsEngine.TickerObject? ticker = graphicsObject as GraphicsEngine.TickerObject;
					if (ticker != null)
					{
						ticker.m_Clock.Pause();
						ticker.m_Clock.Restart();
					}
				}
			}
		}

		/// <summary>
		/// Begins the storyboard for m_currentEvent again: the last command while running, or None
		/// after Pause. Tickers are restarted without being paused, and clock and media replay from
		/// the start before Running is reported.
		/// </summary>
		public void Reset()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				m_currentState = GTAnimationState.Running;

				GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
				if (storyboards != null && storyboards.Length > 0)
				{
					m_composition.BeginStoryboard(m_currentEvent, false);
				}

				GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					GraphicsEngine.TickerObject? ticker = graphicsObject as GraphicsEngine.TickerObject;
					if (ticker != null)
					{
						ticker.m_Clock.Restart();
					}
				}

				GraphicsEngine.GraphicsClock? clock = m_composition.GetClock();
				if(clock != null)
				{
					clock.Replay();
					clock.ReplayMedia();
				}


				if (m_callback != null)
				{
					m_callback.OnAnimationStateChanged(m_id, GTAnimationState.Running);
				}
			}
		}

		/// <summary>
		/// Acts on the first object whose name matches by culture-sensitive CompareTo; elementName
		/// is expected to name a text object. command is cast to the countdown state enum, and a
		/// transition is applied only when the countdown can run and is not already in that state.
		/// </summary>
		public void SendCountdownState(String elementName, int command, bool reset)
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					if (graphicsObject.Name.CompareTo(elementName) == 0)
					{
						GraphicsEngine.TextObjectBase textObject = (graphicsObject as GraphicsEngine.TextObjectBase);
						if (textObject.Countdown == null)
						{
							break;
						}

						GraphicsEngine.GraphicsCountdownState countdownState = (GraphicsEngine.GraphicsCountdownState)command;
						if (!textObject.Countdown.CanRun)
						{
							break;
						}

						if (countdownState == GraphicsEngine.GraphicsCountdownState.Playing && textObject.Countdown.State != GraphicsEngine.GraphicsCountdownState.Playing)
						{
							// Source id and element name are stamped on the countdown before each
							// transition so the countdown knows which title and element it belongs
							// to.
							textObject.Countdown.sourceId = this.m_id;
							textObject.Countdown.element = elementName;
							textObject.Countdown.StartCountdown(textObject);
						}
						else if (countdownState == GraphicsEngine.GraphicsCountdownState.Paused && textObject.Countdown.State != GraphicsEngine.GraphicsCountdownState.Paused)
						{
							textObject.Countdown.sourceId = this.m_id;
							textObject.Countdown.element = elementName;
							textObject.Countdown.Pause(textObject);
						}
						else if (countdownState == GraphicsEngine.GraphicsCountdownState.Stopped && textObject.Countdown.State != GraphicsEngine.GraphicsCountdownState.Stopped)
						{
							textObject.Countdown.sourceId = this.m_id;
							textObject.Countdown.element = elementName;
							textObject.Countdown.StopCountdown(textObject, reset);
						}
						// The loop stops at the first name match even when nothing changed, so
						// later objects with the same name are never reached.
						break;
					}
				}
			}
		}


		/// <summary>
		/// Returns the countdown state as an int, or -1 when there is no composition, no matching
		/// name, no countdown, or a countdown that cannot run.
		/// </summary>
		public int GetCountdownState(String elementName)
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return -1;
				}

				GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
				foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
				{
					if (graphicsObject.Name.CompareTo(elementName) == 0)
					{
						GraphicsEngine.TextObjectBase textObject = (graphicsObject as GraphicsEngine.TextObjectBase);
						if (textObject.Countdown == null || !textObject.Countdown.CanRun)
						{
							break;
						}


						return (int)textObject.Countdown.State;
					}
				}

				return -1;
			}
		}

		/// <summary>
		/// Accepts only the listed event types; any other int, including values outside the enum,
		/// is rejected, so SendCommand ignores it.
		/// </summary>
		static private bool IsCommandIdLegal(int commandId)
		{
			bool ok = false;
			GraphicsEventType t = (GraphicsEngine.GraphicsEventType)commandId;
			if (t == GraphicsEngine.GraphicsEventType.None || t == GraphicsEngine.GraphicsEventType.TransitionIn ||
				t == GraphicsEngine.GraphicsEventType.Page1 || t == GraphicsEngine.GraphicsEventType.Page2 ||
				t == GraphicsEngine.GraphicsEventType.Page3 || t == GraphicsEngine.GraphicsEventType.Page4 ||
				t == GraphicsEngine.GraphicsEventType.Page5 || t == GraphicsEngine.GraphicsEventType.Page6 ||
				t == GraphicsEngine.GraphicsEventType.Page7 || t == GraphicsEngine.GraphicsEventType.Page8 ||
				t == GraphicsEngine.GraphicsEventType.Page9 || t == GraphicsEngine.GraphicsEventType.Page10 ||
				t == GraphicsEngine.GraphicsEventType.TransitionOut || t == GraphicsEngine.GraphicsEventType.DataChangeIn ||
				t == GraphicsEngine.GraphicsEventType.DataChangeOut || t == GraphicsEngine.GraphicsEventType.Continuous)
			{
				ok = true;
			}

			return ok;
		}
		/// <summary>
		/// Returns a Chinese display label for each event type that QueryCommandList can list, and
		/// null for any other type, which makes QueryCommandList skip that storyboard.
		/// </summary>
		static private string? GetGraphicsEventTypeFriendlyName(GraphicsEngine.GraphicsEventType type)
		{
			string? name = null;
			if (type == GraphicsEngine.GraphicsEventType.None)
			{
				name = "静态画面";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page1)
			{
				name = "页面切换动画1";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page2)
			{
				name = "页面切换动画2";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page3)
			{
				name = "页面切换动画3";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page4)
			{
				name = "页面切换动画4";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page5)
			{
				name = "页面切换动画5";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page6)
			{
				name = "页面切换动画6";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page7)
			{
				name = "页面切换动画7";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page8)
			{
				name = "页面切换动画8";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page9)
			{
				name = "页面切换动画9";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Page10)
			{
				name = "页面切换动画10";
			}
			else if (type == GraphicsEngine.GraphicsEventType.TransitionIn)
			{
				name = "进入动画";
			}
			else if (type == GraphicsEngine.GraphicsEventType.TransitionOut)
			{
				name = "退出动画";
			}
			else if (type == GraphicsEngine.GraphicsEventType.DataChangeIn)
			{
				name = "进入动画（修改）";
			}
			else if (type == GraphicsEngine.GraphicsEventType.DataChangeOut)
			{
				name = "退出动画（修改）";
			}
			else if (type == GraphicsEngine.GraphicsEventType.Continuous)
			{
				name = "持续动画";
			}


			return name;
		}

		/// <summary>
		/// While paused, TransitionIn hides every object and returns, TransitionOut shows them all,
		/// and other commands do nothing. While running, it begins the command's storyboard,
		/// replays clock and media and reports Running. For example, TransitionOut sent while
		/// paused only makes objects visible; no storyboard starts.
		/// </summary>
		public void SendCommand(int commandId)
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}

				if (!IsCommandIdLegal(commandId))
				{
					return;
				}

				if (m_currentState == GTAnimationState.Paused)
				{
					GraphicsEngine.GraphicsEventType commandType = (GraphicsEngine.GraphicsEventType)commandId;
					if (commandType == GraphicsEngine.GraphicsEventType.TransitionIn)
					{
						GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
						foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
						{
							graphicsObject.Visible = false;
						}
						return;
					}
					else if (commandType == GraphicsEngine.GraphicsEventType.TransitionOut)
					{
						GraphicsEngine.GraphicsObject[] allObjects = m_composition.GetAllObjects();
						foreach (GraphicsEngine.GraphicsObject graphicsObject in allObjects)
						{
							graphicsObject.Visible = true;
						}
					}
				}
				else if (m_currentState == GTAnimationState.Running)
				{
					Trace.WriteLine("BeginStoryboard commandId:" + commandId.ToString());
					// m_currentEvent changes only in the running branch, so a completion raised
					// later reports this command id.
					m_currentEvent = new GraphicsEngine.GraphicsEventItem((GraphicsEngine.GraphicsEventType)commandId, "");
					m_composition.BeginStoryboard(m_currentEvent, false);

					Trace.WriteLine("Replay commandId:" + commandId.ToString());
					m_composition.GetClock().Replay();

					Trace.WriteLine("ReplayMedia commandId:" + commandId.ToString());
					m_composition.GetClock().ReplayMedia();

					Trace.WriteLine("ReplayMedia completed commandId:" + commandId.ToString());



					if (m_callback != null)
					{
						m_callback.OnAnimationStateChanged(m_id, GTAnimationState.Running);
					}
				}
			}
		}

		/// <summary>
		/// Lists only TransitionIn and TransitionOut storyboards, sorted by
		/// GTAnimationCommandComparetor. The list is returned only when at least one TransitionOut
		/// was seen; a title with only TransitionIn yields "[]", and several storyboards of one
		/// type each add an entry.
		/// </summary>
		public string QueryCommandList()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return "[]";
				}

				bool foundTransitionOut = false;
				GraphicsEngine.GraphicsStoryboard[] storyboards = m_composition.GetAllStoryboards();
				List<GTAnimationCommand> list = new List<GTAnimationCommand>();
				foreach (GraphicsEngine.GraphicsStoryboard storyboard in storyboards)
				{
					if (storyboard.Type == GraphicsEngine.GraphicsEventType.TransitionIn || storyboard.Type == GraphicsEngine.GraphicsEventType.TransitionOut)
					{
						String? friendlyName = GetGraphicsEventTypeFriendlyName(storyboard.Type);
						if (friendlyName != null)
						{
							if(!foundTransitionOut && storyboard.Type == GraphicsEngine.GraphicsEventType.TransitionOut)
								foundTransitionOut = true;

							GTAnimationCommand command = new GTAnimationCommand();
							command.commandId = storyboard.Type;
							command.friendlyName = friendlyName;
							list.Add(command);
						}
					}
				}
				if (foundTransitionOut)
				{
					list.Sort(new GTAnimationCommandComparetor());
					return JsonConvert.SerializeObject(list);
				}

				return "[]";
			}
		}

		/// <summary>
		/// Stores the flag without the lock; the field is volatile so other threads see the new
		/// value.
		/// </summary>
		public void EnableLoop(bool enable)
		{
			m_enableLoop = enable;
		}

		/// <summary>
		/// Joins the extraction and thumbnail threads while holding m_lock, so resource paths and
		/// thumbnails are complete before the walk; callers block until both finish. The tree is
		/// walked only while m_elements is empty, and later calls resend the current, possibly
		/// edited, values.
		/// </summary>
		public void EnumProperty()
		{
			lock (m_lock)
			{
				if (m_composition == null)
				{
					return;
				}


				if (m_extractResourceThread != null)
				{
					m_extractResourceThread.Join();
					m_extractResourceThread = null;
				}

				if (m_thumbnailThread != null)
				{
					m_thumbnailThread.Join();
					m_thumbnailThread = null;
				}

				if (!m_elements.Any<GraphicsEngine.GraphicsObject>())
				{
					// Top-level objects are walked in reverse order of the Objects collection, and
					// layers are walked the same way, so entries appear in that reversed order.
					List<GraphicsEngine.GraphicsObject> list = m_composition.Objects.ToList<GraphicsEngine.GraphicsObject>();
					if (list.Count > 0)
					{
						list.Reverse();
					}

					foreach (GraphicsEngine.GraphicsObject @object in list)
					{
						this.WalkThroughtProperties(@object);
					}

					foreach(GTAnimationProperty prop in m_propertySet)
					{
						// Flags are keyed by element name, so elements sharing a name share one
						// dirty flag.
						m_propUpdateCache[prop.element] = false;
					}
				}
				List<GTAnimationProperty> propertySet = new List<GTAnimationProperty>();
				// The entries are copied into a new list before serialization; the entry objects
				// themselves are shared with m_propertySet.
				foreach (GTAnimationProperty prop in m_propertySet)
				{
					propertySet.Add(prop);
				}

				String JsonStr = JsonConvert.SerializeObject(propertySet);
				if (m_callback != null)
				{
					m_callback.OnAnimationProperty(m_id, JsonStr);
				}
			}
		}

		/// <summary>
		/// Adds text, font and fill values as strings with Add, which throws on a duplicate key, so
		/// props must not already hold these keys. Fill packs the 0..1 float channels times 255,
		/// truncated, into one ARGB int. For example, A=1, R=1, G=0.5, B=0 gives 255, 255, 127, 0,
		/// which is 0xFFFF7F00, written as -33024.
		/// </summary>
		private void GetTextObjectProperty(GraphicsEngine.TextObjectBase textObject, Dictionary<string, string> props)
		{
			props.Add("Text", textObject.Text);
			props.Add("FontFamily", textObject.FontFamily);
			props.Add("FontStyle", textObject.FontStyle.ToString());
			props.Add("FontWeight", string.Format("{0}", (int)textObject.FontWeight));
			props.Add("FontSize", textObject.FontSize.ToString());
			if (textObject.Countdown != null && textObject.Countdown.CanRun)
			{
				// Countdown settings travel as a JSON string nested inside the flat string map;
				// SetTextProperty parses the same four keys back.
				Dictionary<string, String> countdownProps = new Dictionary<string, String>();
				countdownProps.Add("Start", string.Format("{0}", (long)textObject.Countdown.Start));
				countdownProps.Add("Duration", string.Format("{0}", textObject.Countdown.Duration));
				countdownProps.Add("Reverse", string.Format("{0}", textObject.Countdown.Reverse));
				countdownProps.Add("Format", string.Format("{0}", textObject.Countdown.Format));
				props.Add("Countdown", JsonConvert.SerializeObject(countdownProps));
			}

			GraphicsEngine.ColorF fillColor = textObject.Fill.Color;
			int a = (int)(fillColor.A * 255);
			int r = (int)(fillColor.R * 255);
			int g = (int)(fillColor.G * 255);
			int b = (int)(fillColor.B * 255);
			int value = ((a << 24) | (r << 16) | (g << 8) | b);
			props.Add("Fill", string.Format("{0}", value));
		}

		/// <summary>
		/// Speed is written as a single, and Direction and Type as ints, so SetTickerProperty can
		/// convert them back with the same conversions.
		/// </summary>
		private void GetTickerProperty(TickerObject ticker, Dictionary<string, string> props)
		{
			props.Add("Speed", string.Format("{0}", Microsoft.VisualBasic.CompilerServices.Conversions.ToSingle(ticker.Speed)));
			props.Add("Direction", string.Format("{0}", Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(ticker.Direction)));
			props.Add("Type", string.Format("{0}", Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(ticker.Type)));
		}

		/// <summary>
		/// Dispatches on the XML type name. Each recognised leaf is added to m_elements, but a
		/// property entry is created only under the type's rule. Images and bitmap rectangles need
		/// a cached source, videos need a thumbnail, rectangles need the Gfx data flag, and QR,
		/// ticker and text types always qualify. Layers recurse and unknown types are skipped.
		/// </summary>
		private void WalkThroughtProperties(GraphicsEngine.GraphicsObject @object)
		{
			if (@object == null)
			{
				return;
			}

			string typeName = @object.XMLAttribute.TypeName;
			if (typeName.CompareTo("Image") == 0)
			{
				GraphicsEngine.ImageObject? imageObject = @object as GraphicsEngine.ImageObject;
				GraphicsEngine.GraphicsProperty property = imageObject.Bitmap.GetProperty("Source");
				// The image is recorded as an element even when its source is not cached, so it
				// can be found by name although no entry exists for it.
				m_elements.Add(imageObject);

				if(m_cacheResources.ContainsKey((String)property.Value))
				{
					GTAnimationProperty prop = new GTAnimationProperty();
					prop.element = imageObject.Name;
					String absoluteResourcePath = m_cacheResources[(String)property.Value];
					prop.properties = new Dictionary<string, string>();
					prop.properties.Add("Source", absoluteResourcePath);
					prop.type = (GTAnimationPropertyType.Image);
					m_propertySet.Add(prop);
					return;
				}
			}
			else if (typeName.CompareTo("Layer") == 0)
			{
				GraphicsEngine.LayerObject? layerObject = @object as GraphicsEngine.LayerObject;
				if (layerObject != null)
				{
					// A layer holds a nested composition; its children are walked in reverse order
					// like the top level, and the layer itself gets no entry.
					List<GraphicsEngine.GraphicsObject> list = layerObject.Composition.Objects.ToList<GraphicsEngine.GraphicsObject>();
					if (list.Count > 0)
					{
						list.Reverse();
					}
					foreach (GraphicsEngine.GraphicsObject item in list)
					{
						this.WalkThroughtProperties(item);
					}
					return;
				}
			}
			else if (typeName.CompareTo("QRCode") == 0)
			{
				GraphicsEngine.QRObject? qrObject = @object as GraphicsEngine.QRObject;
				m_elements.Add(qrObject);
				GTAnimationProperty property = new GTAnimationProperty();
				property.element = qrObject.Name;
				property.properties = new Dictionary<string, string>();
				property.properties.Add("Text", qrObject.Text);
				property.type = GTAnimationPropertyType.QRCode;
				m_propertySet.Add(property);
				return;
			}
			else if (typeName.CompareTo("Ticker") == 0)
			{
				GraphicsEngine.TickerObject? ticker = @object as GraphicsEngine.TickerObject;
				m_elements.Add(ticker);
				GTAnimationProperty property = new GTAnimationProperty();
				property.element = ticker.Name;
				property.properties = new Dictionary<string, string>();
				this.GetTextObjectProperty(ticker, property.properties);
				this.GetTickerProperty(ticker, property.properties);
				property.type = GTAnimationPropertyType.Ticker;
				m_propertySet.Add(property);
				return;
			}
			else if (typeName.CompareTo("TextBlock") == 0)
			{
				GraphicsEngine.TextObject? textBlock = @object as GraphicsEngine.TextObject;
				m_elements.Add(textBlock);
				GTAnimationProperty property = new GTAnimationProperty();
				property.element = textBlock.Name;
				property.properties = new Dictionary<string, string>();
				this.GetTextObjectProperty(textBlock, property.properties);
				property.type = GTAnimationPropertyType.TextBlock;
				m_propertySet.Add(property);
				return;
			}
			else if (typeName.CompareTo("Text3D") == 0)
			{
				GraphicsEngine.Text3DObject? text3d = @object as GraphicsEngine.Text3DObject;
				m_elements.Add(text3d);
				GTAnimationProperty property = new GTAnimationProperty();
				property.element = text3d.Name;
				property.properties = new Dictionary<string, string>();
				this.GetTextObjectProperty(text3d, property.properties);
				property.type = GTAnimationPropertyType.Text3D;
				m_propertySet.Add(property);
				return;
			}
			else if (typeName.CompareTo("Video") == 0)
			{
				GraphicsEngine.VideoObject? videoObject = @object as GraphicsEngine.VideoObject;
				m_elements.Add(videoObject);
				// Thumbnails are looked up by file name only, so two videos with the same file
				// name in different folders map to one thumbnail path.
				string fileName = Path.GetFileName(videoObject.Source);
				if (m_videoSourceThumbnails != null && m_videoSourceThumbnails.ContainsKey(fileName))
				{
					string path = m_videoSourceThumbnails[fileName];
					GTAnimationProperty property = new GTAnimationProperty();
					property.element = videoObject.Name;
					property.properties = new Dictionary<string, string>();
					// Source carries the thumbnail path for display; SetVideoObjectProperty has no
					// Source handling, so editing it changes no object.
					property.properties.Add("Source", path);
					property.properties.Add("RepeatBehavior", string.Format("{0}", videoObject.RepeatBehavior));
					property.properties.Add("Volume", string.Format("{0}", videoObject.Volume));
					property.properties.Add("IsMuted", string.Format("{0}", videoObject.IsMuted));

					property.type = GTAnimationPropertyType.Video;
					m_propertySet.Add(property);
					return;
				}
			}
			else if (typeName.CompareTo("Rectangle") == 0)
			{
				GraphicsEngine.RectangleObject? rectangleObject = @object as GraphicsEngine.RectangleObject;
				if (rectangleObject != null && rectangleObject.DataFlags == GraphicsDataFlags.Gfx)
				{
					GTAnimationProperty property = new GTAnimationProperty();
					property.type = GTAnimationPropertyType.Rectangle;
					property.element = rectangleObject.Name;
					property.properties = new Dictionary<string, string>();


					m_elements.Add(rectangleObject);
					// Colour fills are reported as BackColor through ColorF.ToString. Bitmap fills
					// are reported as Source only when cached, and any other brush type leaves the
					// rectangle in m_elements without an entry.
					GraphicsEngine.GraphicsBrushType type = rectangleObject.Fill.Type;
					if (type == GraphicsEngine.GraphicsBrushType.Color)
					{
						GraphicsEngine.ColorF color = rectangleObject.Fill.Color;
						property.properties.Add("BackColor", color.ToString());
						m_propertySet.Add(property);
						return;
					}
					if (type != GraphicsEngine.GraphicsBrushType.Bitmap)
					{
						return;
					}
					GraphicsEngine.GraphicsProperty sourceProperty = rectangleObject.Fill.Bitmap.GetProperty("Source");
					if (m_cacheResources.ContainsKey((String)sourceProperty.Value))
					{
						String absoluteResourcePath = m_cacheResources[(String)sourceProperty.Value];
						property.properties = new Dictionary<string, string>();
						property.properties.Add("Source", absoluteResourcePath);
						m_propertySet.Add(property);
					}
					return;
				}
			}
		}

		/// <summary>
		/// Works in two steps. First, when all three strings are given, the first entry with that
		/// element name is edited; only keys it already holds are changed, and the element is
		/// marked dirty. Then, when forceUpdate is set, every dirty element is cleared and all of
		/// its keys are pushed to the live object. For example,
		/// SetProperty("Title","Text","Hi",false) followed by SetProperty(null,null,null,true)
		/// applies the text.
		/// </summary>
		public void SetProperty(String property, String key, String value, bool forceUpdate)
		{
			lock (m_lock)
			{
				GTAnimationProperty? gtprop = null;
				if (m_composition == null)
				{
					return;
				}

				if (!m_elements.Any<GraphicsEngine.GraphicsObject>())
				{
					// Nothing happens until EnumProperty has filled m_elements, even for a forced
					// update.
					return;
				}

				if (m_propertySet.Any<GTAnimationProperty>() && property != null && key != null && value != null)
				{
					foreach (GTAnimationProperty candidate in m_propertySet)
					{
						if (candidate.element.CompareTo(property) == 0)
						{
							gtprop = candidate;
							break;
						}
					}


					if (gtprop != null && gtprop.properties.ContainsKey(key))
					{
						gtprop.properties[key] = value;
						m_propUpdateCache[property] = true;
					}
				}

				gtprop = null;
				if (forceUpdate)
				{
					Dictionary<string, bool> dict = m_propUpdateCache;
					List<string> keys = new List<string>();
					// Keys are copied to a list so flags can be written while iterating over the
					// names.
					keys.AddRange(dict.Keys);
					foreach (string name in keys)
					{
						gtprop = null;
						if (dict[name])
						{
							dict[name] = false;
							foreach (GTAnimationProperty candidate in m_propertySet)
							{
								if (candidate.element.CompareTo(name) == 0)
								{
									gtprop = candidate;
									break;
								}
							}

							if (gtprop != null)
							{
								GraphicsEngine.GraphicsObject? target = null;

								foreach (GraphicsEngine.GraphicsObject element in m_elements)
								{
									if (element.Name.CompareTo(name) == 0)
									{
										target = element;
										break;
									}
								}

								if (target != null)
								{
									Dictionary<string, string> props = gtprop.properties;

									// The target's current text values are read fresh so
									// SetTextProperty can skip a Fill equal to the one already
									// applied.
									Dictionary<string, string> srcProps = new Dictionary<string, string>();
									GraphicsEngine.TextObjectBase? textObject = target as GraphicsEngine.TextObjectBase;
									if (textObject != null)
									{
										this.GetTextObjectProperty(textObject, srcProps);
									}


									// Every key of the entry is reapplied, not just the edited
									// one, so each key with a matching data storyboard restarts
									// its animation.
									foreach (var item in props)
									{
										AcutalSetProperty(target, item.Key, item.Value, srcProps, true);
									}

								}
							}
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// Applies one key through the setter for the object's XML type name, then looks for a
		/// storyboard whose DataName equals the element name, a dot and the key, such as
		/// "Title.Text". At the first match it ends the current storyboard and begins
		/// DataChangeOut, then DataChangeIn, for that data name.
		/// </summary>
		private void AcutalSetProperty(GraphicsEngine.GraphicsObject @object, string key, string value, Dictionary<String, String>srcProps, bool forceUpdate)
		{
			if (@object == null)
			{
				return;
			}

			string typeName = @object.XMLAttribute.TypeName;
			if (typeName.CompareTo("Image") == 0)
			{
				GraphicsEngine.ImageObject? imageObject = @object as GraphicsEngine.ImageObject;
				this.SetImageProperty(imageObject, key, value);
			}
			else if (typeName.CompareTo("QRCode") == 0)
			{
				GraphicsEngine.QRObject? qrObject = @object as GraphicsEngine.QRObject;
				this.SetQRCodeProperty(qrObject, key, value);
			}
			else if (typeName.CompareTo("Ticker") == 0)
			{
				GraphicsEngine.TickerObject? ticker = @object as GraphicsEngine.TickerObject;
				SetTickerProperty(ticker, key, value, srcProps);
			}
			else if (typeName.CompareTo("TextBlock") == 0)
			{
				GraphicsEngine.TextObject? textBlock = @object as GraphicsEngine.TextObject;
				SetTextBlockProperty(textBlock, key, value, srcProps);
			}
			else if (typeName.CompareTo("Text3D") == 0)
			{
				GraphicsEngine.Text3DObject? text3d = @object as GraphicsEngine.Text3DObject;
				SetText3DProperty(text3d, key, value, srcProps);
			}
			else if (typeName.CompareTo("Video") == 0)
			{
				GraphicsEngine.VideoObject? videoObject = @object as GraphicsEngine.VideoObject;
				SetVideoObjectProperty(videoObject, key, value);
			}
			else if (typeName.CompareTo("Rectangle") == 0)
			{
				GraphicsEngine.RectangleObject? rectangleObject = @object as GraphicsEngine.RectangleObject;
				SetRectangleObjectProperty(rectangleObject, key, value);
			}

			string dataName = @object.Name + "." + key;
			GraphicsEngine.GraphicsStoryboard[] array = m_composition.GetAllStoryboards();
			foreach (GraphicsEngine.GraphicsStoryboard graphicsStoryboard in array)
			{
				if (graphicsStoryboard.DataName.CompareTo(dataName) == 0)
				{
					m_composition.EndStoryboard(false);
					m_composition.BeginStoryboard(GraphicsEngine.GraphicsEventType.DataChangeOut, dataName, false);
					m_composition.BeginStoryboard(GraphicsEngine.GraphicsEventType.DataChangeIn, dataName, false);
					return;
				}
			}
		}

		/// <summary>
		/// Handles the keys shared by text types and silently ignores any other key, which lets
		/// SetTickerProperty pass ticker keys through first. FontWeight, FontSize and Fill use
		/// Convert, which throws on text that is not a number; that exception reaches the caller.
		/// </summary>
		private void SetTextProperty(GraphicsEngine.TextObjectBase @object, string key, string value, Dictionary<String, String>? srcProps)
		{
			if (key.CompareTo("FontFamily") == 0)
			{
				@object.FontFamily = value;
				return;
			}
			if (key.CompareTo("FontWeight") == 0)
			{
				int weight = System.Convert.ToInt32(value);
				@object.FontWeight = (GraphicsEngine.GraphicsFontWeight)weight;
				return;
			}
			if (key.CompareTo("FontStyle") == 0)
			{
				// Any value other than exactly "Italic" or "Oblique" falls back to Normal.
				GraphicsEngine.GraphicsFontStyle fontStyle = GraphicsEngine.GraphicsFontStyle.Normal;
				if (value.CompareTo("Italic") == 0)
				{
					fontStyle = GraphicsEngine.GraphicsFontStyle.Italic;
				}
				else if (value.CompareTo("Oblique") == 0)
				{
					fontStyle = GraphicsEngine.GraphicsFontStyle.Oblique;
				}

				@object.FontStyle = fontStyle;
				return;
			}
			if (key.CompareTo("FontSize") == 0)
			{
				float size = System.Convert.ToSingle(value);
				@object.FontSize = size;
				return;
			}
			if (key.CompareTo("Text") == 0)
			{
				@object.Text = value;
				return;
			}
			if (key.CompareTo("Fill") == 0)
			{
				if(srcProps != null)
				{
					if(srcProps.ContainsKey("Fill"))
					{
						// A fill equal to the current packed value is skipped, so unchanged
						// colours do not create a new brush.
						if(srcProps["Fill"].CompareTo(value) == 0)
						{
							return;
						}
					}
				}
				int intValue = System.Convert.ToInt32(value);
				// Unpacks the ARGB int built by GetTextObjectProperty; masking with 255 after the
				// shift turns negative values back into channels, so -33024 gives 255, 255, 127,
				// 0.
				int a = (intValue >> 24) & 255;
				int r = (intValue >> 16) & 255;
				int g = (intValue >> 8) & 255;
				int b = intValue & 255;
				GraphicsEngine.GraphicsBrush brush = new GraphicsEngine.GraphicsBrush(m_composition);
				brush.Color = GraphicsEngine.ColorF.FromARGB(a / 255f, r / 255f, g / 255f, b / 255f);
				@object.Fill = brush;
				return;
			}
			if (key.CompareTo("Countdown") == 0)
			{
				// Only the countdown fields present in the JSON are changed, and only when the
				// object already has a countdown; parse errors are traced and the key is otherwise
				// ignored.
				try
				{
					JObject countdonwConfig = (JObject)JsonConvert.DeserializeObject(value);
					if (@object.Countdown != null)
					{
						GraphicsCountdown countdown = @object.Countdown;
						JToken outvalue;
	
						if (countdonwConfig.TryGetValue("Duration", out outvalue))
						{
							countdown.Duration = long.Parse(outvalue.ToString());
						}
						if (countdonwConfig.TryGetValue("Format", out outvalue))
						{
							countdown.Format = outvalue.ToString();
						}
						if (countdonwConfig.TryGetValue("Reverse", out outvalue))
						{
							countdown.Reverse = bool.Parse(outvalue.ToString().ToLower());
						}
						if (countdonwConfig.TryGetValue("Start", out outvalue))
						{
							countdown.Start = long.Parse(outvalue.ToString());
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Countdown error:" + ex.Message);
				}
				return;
			}
		}

		private void SetTextBlockProperty(GraphicsEngine.TextObject @object, string key, string value, Dictionary<String, String>? srcProps)
		{
			this.SetTextProperty(@object, key, value, srcProps);
		}

		private void SetTextBlockProperty(GraphicsEngine.TextObject @object, string key, string value)
		{
			this.SetTextProperty(@object, key, value, null);
		}

		/// <summary>
		/// Text keys are applied first and ticker keys after; the two key sets do not overlap, so
		/// each key changes at most one property.
		/// </summary>
		private void SetTickerProperty(GraphicsEngine.TickerObject @object, string key, string value, Dictionary<String, String>? srcProps)
		{
			if (key == null || value == null)
			{
				return;
			}

			this.SetTextProperty(@object, key, value, srcProps);
			if (key.CompareTo("Speed") == 0)
			{
				@object.Speed = Microsoft.VisualBasic.CompilerServices.Conversions.ToSingle(value);
				return;
			}
			if (key.CompareTo("Direction") == 0)
			{
				@object.Direction = (GraphicsEngine.GraphicsTickerDirection)Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(value);
				return;
			}
			if (key.CompareTo("Type") == 0)
			{
				@object.Type = (GraphicsEngine.GraphicsTickerType)Microsoft.VisualBasic.CompilerServices.Conversions.ToInteger(value);
				return;
			}
			key.CompareTo("Template");
		}

		/// <summary>
		/// Source and Bitmap are mapped to a cached file by FilterCacheSource; an empty result
		/// leaves the bitmap as it was. SizeMode accepts only the exact names Normal, Stretch and
		/// Centered.
		/// </summary>
		private void SetImageProperty(GraphicsEngine.ImageObject @object, string key, string value)
		{
			if (key == null)
			{
				return;
			}

			if (key.CompareTo("Source") == 0 || key.CompareTo("Bitmap") == 0)
			{
				GraphicsEngine.GraphicsBitmapSource? bitmapSource = @object.Bitmap as GraphicsEngine.GraphicsBitmapSource;
				string cacheFileName = GraphicsEngine.ResourceHelper.FilterCacheSource(gFactory, m_instance, value);
				if (!String.IsNullOrEmpty(cacheFileName))
				{
					bitmapSource.Source = cacheFileName;
					return;
				}
			}
			else if (key.CompareTo("SizeMode") == 0 && value != null)
			{
				if (value.CompareTo("Normal") == 0)
				{
					@object.SizeMode = GraphicsBitmapSizeMode.Normal;
					return;
				}
				if (value.CompareTo("Stretch") == 0)
				{
					@object.SizeMode = GraphicsBitmapSizeMode.Stretch;
					return;
				}
				if (value.CompareTo("Centered") == 0)
				{
					@object.SizeMode = GraphicsBitmapSizeMode.Centered;
					return;
				}
			}
		}

		/// <summary>
		/// Source and Bitmap go through the same cache mapping as images and apply to the fill's
		/// bitmap; BackColor replaces the fill with a new solid brush parsed with ColorF.FromHTML.
		/// </summary>
		private void SetRectangleObjectProperty(GraphicsEngine.RectangleObject @object, string key, string value)
		{
			if (key == null || this.m_composition == null)
			{
				return;
			}

			if (key.CompareTo("Source") == 0 || key.CompareTo("Bitmap") == 0)
			{
				GraphicsEngine.GraphicsBitmapSource? bitmapSource = @object.Fill.Bitmap as GraphicsEngine.GraphicsBitmapSource;
				String cacheFileName = GraphicsEngine.ResourceHelper.FilterCacheSource(gFactory, m_instance, value);
				if (!String.IsNullOrEmpty(cacheFileName))
				{
					bitmapSource.Source = cacheFileName;
				}
			}
			else
			{
				if (key.CompareTo("BackColor") == 0)
				{
					GraphicsEngine.GraphicsBrush brush = new GraphicsEngine.GraphicsBrush(this.m_composition);
					brush.Color = GraphicsEngine.ColorF.FromHTML(value);
					@object.Fill = brush;
				}
			}
		}

		/// <summary>
		/// RepeatBehavior and Volume are applied only when the value parses as an int; otherwise
		/// the key is ignored. IsMuted uses Convert.ToBoolean, which throws on anything other than
		/// true or false text.
		/// </summary>
		private void SetVideoObjectProperty(GraphicsEngine.VideoObject @object, string key, string value)
		{
			if (key == null)
			{
				return;
			}

			int repeatBehavior;
			if (key.CompareTo("RepeatBehavior") == 0 && int.TryParse(value, out repeatBehavior))
			{
				@object.RepeatBehavior = repeatBehavior;
				return;
			}

			if (key.CompareTo("IsMuted") == 0)
			{
				@object.IsMuted = System.Convert.ToBoolean(value);
				return;
			}

			int volume;
			if (key.CompareTo("Volume") == 0 && int.TryParse(value, out volume))
			{
				@object.Volume = volume;
				return;
			}

		}


		private void SetText3DProperty(GraphicsEngine.Text3DObject @object, string key, string value, Dictionary<String, String>? srcProps)
		{
			this.SetTextProperty(@object, key, value, srcProps);
		}

		/// <summary>
		/// Only the Text key changes a QR object; every other key is ignored.
		/// </summary>
		private void SetQRCodeProperty(GraphicsEngine.QRObject @object, string key, string value)
		{
			if (key.CompareTo("Text") == 0)
			{
				@object.Text = value;
			}
		}

		/// <summary>
		/// Runs without the lock. It writes the live composition to filePath as a zip, with ToZip
		/// called with true, and returns false when there is no instance or composition, or when
		/// writing throws, in which case the message is traced.
		/// </summary>
		public bool SaveAs(string filePath)
		{
			if (m_instance == null)
			{
				return false;
			}

			GraphicsEngine.GraphicsComposition composition = m_instance.Composition;
			if (composition == null)
			{
				return false;
			}

			try
			{
				composition.ToZip(true).Save(filePath);
				return true;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// A repeated pipe name is a no-op. Otherwise any old server is released, an empty name
		/// only records itself, and a new server is started with the current instance and handle. A
		/// server created before a title loads holds null and zero until a reload through
		/// CreateInstance updates it.
		/// </summary>
		public void CreateSignalServer(string pipeName)
		{
			lock (m_lock)
			{
			}

			if (pipeName == m_pipeName)
			{
				return;
			}

			if (m_signalGTTitleServer != null)
			{
				m_signalGTTitleServer.Release();
				m_signalGTTitleServer = null;
			}

			if (string.IsNullOrEmpty(pipeName))
			{
				m_pipeName = pipeName;
				return;
			}

			m_signalGTTitleServer = new GraphicsEngine.SignalGTTitleServer(pipeName);
			m_signalGTTitleServer.Instance = m_instance;
			m_signalGTTitleServer.SharedHandle = m_sharedTextureHandle;
			m_signalGTTitleServer.OnRenderTypeChanged += OnRenderTypeChanged;
			m_signalGTTitleServer.OnReloadZip += OnReloadZip;
			m_signalGTTitleServer.Start();
			m_pipeName = pipeName;
		}

		/// <summary>
		/// Returns false when no signal server exists, so audio callbacks flow to the host by
		/// default.
		/// </summary>
		public bool GetRenderType()
		{
			bool renderType = false;
			if (m_signalGTTitleServer != null)
			{
				renderType = m_signalGTTitleServer.RenderType;
			}
			return renderType;
		}

		/// <summary>
		/// Raised by the signal server; the reload runs on the thread that raised the event and
		/// takes m_lock inside CreateInstance.
		/// </summary>
		private void OnReloadZip(object? sender, EventArgs e)
		{
			String path = m_signalGTTitleServer.GTZipPath;
			CreateInstance(path);
		}

		/// <summary>
		/// Redraws, then in render mode pauses the title and stops rendering; leaving render mode
		/// re-enables rendering without resuming playback. The shared destination is told the same
		/// mode.
		/// </summary>
		private void OnRenderTypeChanged(object? sender, EventArgs e)
		{
			bool renderType = m_signalGTTitleServer.RenderType;
			if (m_instance != null)
			{
				m_instance.Invalidate();
				if (renderType)
				{
					Pause();
					m_instance.AllowRender = false;
				}
				else
				{
					m_instance.AllowRender = true;
				}
			}
			if (m_sharedDestination != null)
			{
				m_sharedDestination?.SetEditor(renderType);
			}
		}
		/// <summary>
		/// Thread body. It makes a fresh folder under the user's application data, in nortarix, tmp
		/// and a new GUID, so each run writes to its own folder. Then it saves the first frame of
		/// each queued video as a PNG named after its source file. Only successful saves are
		/// recorded, so failed videos later get no property entry.
		/// </summary>
		private void GenThumbnailLoop()
		{
			string appDataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			Guid guid = Guid.NewGuid();
			string eachVideoThumbDir = Path.Combine(appDataFolder, "nortarix", "tmp", guid.ToString());
			if (!Directory.Exists(eachVideoThumbDir))
			{
				Directory.CreateDirectory(eachVideoThumbDir);
			}

			if (m_videoSourceThumbnails == null)
			{
				m_videoSourceThumbnails = new Dictionary<string, string>();
			}

			m_videoSourceThumbnails.Clear();
			while (m_videoObjects.Count > 0)
			{
				if (m_stopGenThumbnail)
				{
					break;
				}

				GraphicsEngine.VideoObject videoObject = (GraphicsEngine.VideoObject)m_videoObjects.Dequeue();
				string thumbnailPath = Path.Combine(eachVideoThumbDir, Path.GetFileName(videoObject.Source) + ".png");
				bool hasError;
				if (GraphicsEngine.VlcContext.SaveVideoFirstFrameAsImage(videoObject.Source, thumbnailPath, out hasError))
				{
					m_videoSourceThumbnails.Add(Path.GetFileName(videoObject.Source), thumbnailPath);
				}
			}
		}

		/// <summary>
		/// Raised by the engine when the storyboards' timelines finish. After TransitionOut the
		/// Continuous storyboard begins; otherwise storyboards are ended. Beginning Continuous does
		/// not change m_currentEvent, so the host is told the id of the event that completed.
		/// </summary>
		void Composition_TimelinesCompleted(System.Object sender, System.EventArgs e)
		{
			if (m_currentEvent.EventType == GraphicsEngine.GraphicsEventType.TransitionOut)
			{
				m_composition.BeginStoryboard(GraphicsEngine.GraphicsEventType.Continuous, "", false);
			}
			else
			{
				m_composition.EndStoryboard(false);
			}
			if (m_callback != null)
			{
				int command = (int)m_currentEvent.EventType;
				m_callback.OnAnimationTimeLineCompleted(m_id, command);
			}
		}

		/// <summary>
		/// Alias for Dispose.
		/// </summary>
		public void Release()
		{
			Dispose();
		}

		/// <summary>
		/// Releases the server and waits up to 1000 ms for each worker thread before aborting it,
		/// swallowing any exception. The destination is removed before the instance is disposed,
		/// then the destination, stream and composition are disposed. The static factory and device
		/// stay alive for other titles.
		/// </summary>
		public void Dispose()
		{
			try
			{
				m_signalGTTitleServer?.Release();
			}
			catch { }

			if (m_thumbnailThread != null)
			{
				m_stopGenThumbnail = true;
				try
				{
					m_thumbnailThread.Join(1000);
					m_thumbnailThread.Abort();
				}
				catch
				{
				}
			}

			if (m_extractResourceThread != null)
			{
				try
				{
					m_extractResourceThread.Join(1000);
					m_extractResourceThread.Abort();
				}
				catch
				{
				}
			}

			if (m_instance != null)
			{
				m_instance.RemoveDestination(m_sharedDestination);
				m_instance.Dispose();
			}
			if (m_sharedDestination != null)
			{
				m_sharedDestination.Dispose();
			}

			if (m_titleStream != null)
			{
				m_titleStream.Dispose();
			}

			m_composition?.Dispose();
		}
	}
}
