/*
 * Hosts a loose XAML UserControl off screen and turns it into a stream of premultiplied BGRA
 * frames for an IWPFTitleRenderer. Setup starts two threads. One is an STA thread that loads the
 * XAML, wraps the control in an HwndSource and then pumps its dispatcher. The other is a pacing
 * loop that advances the animation in fixed 1000/24 ms steps. Work on the WPF objects travels as
 * registered window messages through XAMLWinMsgRegisterHelper to WPFHwndSourceHook, so it runs on
 * the thread that owns the control, and results come back through fields such as DurationTS,
 * CommandListJson and TitleElementProperties. Public calls lock on the instance and post
 * XAMLTitleState values to a synchronized queue that the loop drains once per frame.
 */
using GraphicsEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using vMixTitleLibrary;

namespace NortaRix.WPFTitleRender
{
	public class WPFTitle : IDisposable
	{
		/// <summary>
		/// Runs RunFunc, which creates every WPF object of the title and then pumps its messages.
		/// </summary>
		private Thread titleThread;

		/// <summary>
		/// Runs CommandFunc, the frame pacing and command loop.
		/// </summary>
		private Thread loopThread;

		/// <summary>
		/// Signalled by RunFunc when title creation throws.
		/// </summary>
		private AutoResetEvent setupEvent = new AutoResetEvent(false);

		/// <summary>
		/// The first Storyboard found in the control's resources; its double animations also feed
		/// doubleAnimations and the overall duration.
		/// </summary>
		private Storyboard storyboardIn;

		/// <summary>
		/// The second Storyboard found in the resources, if any; any further storyboards are not
		/// picked up.
		/// </summary>
		private Storyboard storyboardOut;

		/// <summary>
		/// Dispatcher of the STA thread, kept so the Destory handler can shut it down.
		/// </summary>
		private Dispatcher dispatcher;

		/// <summary>
		/// Double animations of storyboardIn that have an explicit time span, keyed by target name;
		/// a later animation on the same target replaces an earlier one. They supply the Duration
		/// property and the overall length.
		/// </summary>
		private Dictionary<string, DoubleAnimation> doubleAnimations = new Dictionary<string, DoubleAnimation>();

		/// <summary>
		/// Last clock time reported by a storyboard, cleared when one completes.
		/// </summary>
		private TimeSpan? CurrentTS = null;

		/// <summary>
		/// Written on the dispatcher thread by CreateTitle and the GetDuration handler, and read
		/// back by MaxDuration.
		/// </summary>
		private TimeSpan DurationTS;

		/// <summary>
		/// Set by the SetLoop handler; CommandFunc uses it to decide whether a completed storyboard
		/// restarts from zero.
		/// </summary>
		private bool enableLoop;

		/// <summary>
		/// Result of CreateTitle. CommandFunc idles until it is true, so a failed load or a
		/// Renderer whose Init returns false keeps the loop from rendering.
		/// </summary>
		private volatile bool init;

		private IWPFTitleRenderer renderer;

		/// <summary>
		/// Backing value for Running, 1 or 0, touched only through Interlocked so both threads see
		/// the current value.
		/// </summary>
		private long running;

		/// <summary>
		/// Backing value for State, kept as a long so Interlocked can read and swap it.
		/// </summary>
		private long state;

		/// <summary>
		/// Property values queued by SetProperty without forceUpdate, keyed as element + "_" +
		/// property, e.g. "Title_Text". A later value for the same key replaces the earlier one.
		/// </summary>
		private Dictionary<string, TempPropData> tempProperies = new Dictionary<string, TempPropData>();

		/// <summary>
		/// Volatile because a caller thread chooses it in SendCommand while the dispatcher thread
		/// begins and seeks it.
		/// </summary>
		private volatile Storyboard currentStoryboard;

		/// <summary>
		/// Carries XAMLTitleState values from the public methods and Storyboard_Completed to
		/// CommandFunc; the constructor replaces it with a Queue.Synchronized wrapper.
		/// </summary>
		private Queue cmdQueue = new Queue();

		public string Path { get; private set; }

		public Stream InStream { get; private set; }

		public HwndSource HwndSource { get; private set; }

		public UserControl UserControl { get; private set; }

		/// <summary>
		/// Render target for the control, created in CreateTitle at the control's size, 96 dpi,
		/// Pbgra32.
		/// </summary>
		public RenderTargetBitmap RTBitmap { get; set; }

		/// <summary>
		/// Whole-bitmap rectangle used by CopyData.
		/// </summary>
		public Int32Rect Rect { get; private set; }

		/// <summary>
		/// Filled by the EnumCommand handler and read by GetCommandList right after its Send.
		/// </summary>
		public string CommandListJson { get; private set; }

		/// <summary>
		/// Cleared by EnumElementProps and filled by EnumProperies on the dispatcher thread.
		/// </summary>
		public List<TitleElementProperty> TitleElementProperties { get; set; } = new List<TitleElementProperty>();


		public Dictionary<XAMLTitleState, int> Orders { get; private set; } = new Dictionary<XAMLTitleState, int>();


		public IWPFTitleRenderer Renderer
		{
			get
			{
				return renderer;
			}
			// Synchronized locks on this instance, the same lock the public methods take with
			// Monitor.Enter(this), so a set waits for any of them that holds it.
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				renderer = value;
			}
		}

		public bool Running
		{
			get
			{
				return Interlocked.Read(ref running) == 1;
			}
			set
			{
				Interlocked.Exchange(ref running, value ? 1 : 0);
			}
		}

		public XAMLTitleState State
		{
			// Written from caller threads and read by the loop thread; Interlocked keeps each
			// 64-bit read and write whole.
			get
			{
				return (XAMLTitleState)Interlocked.Read(ref state);
			}
			set
			{
				Interlocked.Exchange(ref state, (int)value);
			}
		}

		public Storyboard CurrentStoryboard
		{
			get
			{
				return currentStoryboard;
			}
			set
			{
				currentStoryboard = value;
			}
		}

		/// <summary>
		/// Writes the machine's WPF render tier to the trace once, when the type is first used.
		/// </summary>
		static WPFTitle()
		{
			int tier = RenderCapability.Tier;
			switch (tier)
			{
			case 0:
				Trace.WriteLine("没有显卡加速功能");
				break;
			case 1:
				Trace.WriteLine("只有部分有显卡加速");
				break;
			case 2:
				Trace.WriteLine("所有功能由显卡加速");
				break;
			default:
				Trace.WriteLine("未知值:" + tier);
				break;
			}
		}

		/// <summary>
		/// Queue.Synchronized returns a wrapper that locks around each call; both public
		/// constructors chain here, so every instance uses the wrapper.
		/// </summary>
		protected WPFTitle()
		{
			cmdQueue = Queue.Synchronized(cmdQueue);
		}

		/// <summary>
		/// Loads the title from a XAML file; relative references in it resolve against the file's
		/// path.
		/// </summary>
		public WPFTitle(string path)
			: this()
		{
			Path = path;
		}

		/// <summary>
		/// Loads the title from a stream; CreateUC passes no base URI for it.
		/// </summary>
		public WPFTitle(Stream stream)
			: this()
		{
			InStream = stream;
		}

		[DllImport("User32.dll")]
		private static extern bool ShowWindow(IntPtr hwnd, int cmd);

		[DllImport("User32.dll")]
		private static extern bool EnableWindow(IntPtr hwnd, bool bFlag);

		[DllImport("User32.dll")]
		private static extern int RegisterWindowMessageA([MarshalAs(UnmanagedType.LPStr)] string lpString);

		[DllImport("user32.dll", EntryPoint = "SendMessageA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Opens the file read-only and passes its path as the base URI; the file is closed once
		/// parsing returns.
		/// </summary>
		public static UserControl LoadXAML(string filePath)
		{
			using (FileStream input = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				return LoadXAML(input, filePath);
			}
		}

		/// <summary>
		/// A base that is not an absolute URI is taken as a file path and made absolute first.
		/// </summary>
		protected static Uri ToBaseUri(string baseUri)
		{
			return Uri.TryCreate(baseUri, UriKind.Absolute, out var absoluteUri) ? absoluteUri : new Uri(System.IO.Path.GetFullPath(baseUri));
		}

		/// <summary>
		/// Returns null when the root element is not a UserControl. With a base URI, a
		/// ParserContext lets relative URIs inside the XAML resolve against it. WPF objects belong
		/// to the thread that creates them, so this has to run on the STA thread that will own the
		/// control.
		/// </summary>
		public static UserControl LoadXAML(Stream stream, string baseUri)
		{
			if (stream == null)
			{
				throw new IOException("流为空");
			}
			// Parsing works on a cleaned in-memory copy instead of the given stream.
			stream = RemoveXClassAttributes(stream);
			if ((Thread.CurrentThread.GetApartmentState() & ApartmentState.STA) != 0)
			{
				throw new Exception("请在STA线程调用");
			}
			if (!string.IsNullOrEmpty(baseUri))
			{
				ParserContext parserContext = new ParserContext();
				parserContext.BaseUri = ToBaseUri(baseUri);
				return XamlReader.Load(stream, parserContext) as UserControl;
			}
			return XamlReader.Load(stream) as UserControl;
		}

		public static Stream RemoveXClassAttributes(string filePath)
		{
			using (FileStream xmlStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				return RemoveXClassAttributes(xmlStream);
			}
		}

		/// <summary>
		/// XamlReader rejects x:Class in loose XAML, so the attribute is stripped from the root
		/// element first. Only an attribute spelled exactly "x:Class" on the root element is
		/// matched. The index runs backwards so RemoveAt does not shift attributes not yet visited.
		/// The returned MemoryStream is rewound to the start and belongs to the caller.
		/// </summary>
		public static Stream RemoveXClassAttributes(Stream xmlStream)
		{
			MemoryStream memoryStream = new MemoryStream();
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(xmlStream);
			for (int index = xmlDocument.DocumentElement.Attributes.Count - 1; index >= 0; index--)
			{
				if (xmlDocument.DocumentElement.Attributes[index].Name == "x:Class")
				{
					xmlDocument.DocumentElement.Attributes.RemoveAt(index);
				}
			}
			xmlDocument.Save(memoryStream);
			memoryStream.Position = 0L;
			return memoryStream;
		}

		/// <summary>
		/// Virtual so a subclass can supply the control another way; a stream, when given, takes
		/// precedence over Path.
		/// </summary>
		protected virtual UserControl CreateUC()
		{
			return (InStream == null) ? LoadXAML(Path) : LoadXAML(InStream, string.Empty);
		}

		/// <summary>
		/// Runs on the STA thread. It builds the HwndSource, the bitmap and the storyboards, then
		/// reports size and length to the renderer; the return value becomes init.
		/// </summary>
		private bool CreateTitle()
		{
			UserControl = CreateUC();
			if (UserControl == null)
			{
				return false;
			}
			// A zero-sized window with no parent gives the control a composition target and a
			// message hook without showing anything.
			HwndSource = new HwndSource(0, 0, 0, 0, 0, string.Empty, IntPtr.Zero);
			// Transparent background, so areas the control leaves unpainted stay at alpha 0.
			HwndSource.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);
			HwndSource.RootVisual = UserControl;
			// Sizes come from the control's own Width and Height, so the XAML root needs explicit
			// values. Arrange lays the control out at that size because no visible window will do
			// it.
			Rect finalRect = new Rect(0.0, 0.0, UserControl.Width, UserControl.Height);
			UserControl.Arrange(finalRect);
			// The hook receives the registered messages that Send posts.
			HwndSource.AddHook(WPFHwndSourceHook);
			XAMLWinMsgRegisterHelper.Register(this);
			// Pbgra32 uses 4 bytes per pixel, the layout CopyData assumes when it computes the
			// stride.
			RTBitmap = new RenderTargetBitmap((int)UserControl.Width, (int)UserControl.Height, 96.0, 96.0, PixelFormats.Pbgra32);
			Rect = new Int32Rect(0, 0, (int)UserControl.Width, (int)UserControl.Height);
			// Storyboards are taken in the order the resource dictionary enumerates its keys: the
			// first becomes storyboardIn and the second storyboardOut. HoldEnd keeps the last
			// animated values on screen after completion.
			IEnumerator enumerator = UserControl.Resources.Keys.GetEnumerator();
			while (enumerator.MoveNext())
			{
				object key = enumerator.Current;
				if (UserControl.Resources[key] is Storyboard storyboard)
				{
					if (storyboardIn == null)
					{
						storyboardIn = storyboard;
						storyboardIn.FillBehavior = FillBehavior.HoldEnd;
					}
					else if (storyboardOut == null)
					{
						storyboardOut = storyboard;
						storyboardOut.FillBehavior = FillBehavior.HoldEnd;
					}
				}
			}
			if (storyboardOut != null)
			{
				// Both storyboards report progress and completion through the same two handlers.
				storyboardOut.CurrentTimeInvalidated += Storyboard_CurrentTimeInvalidated;
				storyboardOut.Completed += Storyboard_Completed;
				// storyboardOut is checked first, so when both exist the title starts on
				// storyboardOut.
				if (CurrentStoryboard == null)
				{
					CurrentStoryboard = storyboardOut;
				}
			}
			if (storyboardIn != null)
			{
				storyboardIn.CurrentTimeInvalidated += Storyboard_CurrentTimeInvalidated;
				storyboardIn.Completed += Storyboard_Completed;
				if (CurrentStoryboard == null)
				{
					CurrentStoryboard = storyboardIn;
				}
				foreach (Timeline child in storyboardIn.Children)
				{
					if (child is DoubleAnimation doubleAnimation && doubleAnimation.Duration.HasTimeSpan)
					{
						string targetName = Storyboard.GetTargetName(doubleAnimation);
						doubleAnimations[targetName] = doubleAnimation;
					}
				}
			}
			// Clearing the XAML's own triggers stops them from starting animations by themselves,
			// leaving this class as the only driver.
			UserControl.Triggers.Clear();
			UserControl.LayoutUpdated += UserControl_LayoutUpdated;
			dispatcher = UserControl.Dispatcher;
			// Begin with isControllable lets later Pause, Seek and Stop calls act on it. Pausing
			// at once freezes it at time zero so the loop can step it by seeking.
			if (CurrentStoryboard != null)
			{
				CurrentStoryboard.Begin(UserControl, isControllable: true);
				CurrentStoryboard.Pause(UserControl);
			}
			// Renders a first frame so the bitmap holds content before the loop asks for one.
			RenderVisual();
			DurationTS = InnerMaxDuration;
			// With no Renderer this yields false, so init stays false and CommandFunc never
			// renders.
			return Renderer?.Init((int)UserControl.Width, (int)UserControl.Height, DurationTS.TotalMilliseconds) ?? false;
		}

		private void UserControl_LayoutUpdated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs on the dispatcher thread for each message of the HwndSource. TryParse picks out the
		/// registered title messages and maps them to a state; other messages leave handled unset.
		/// </summary>
		private IntPtr WPFHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (XAMLWinMsgRegisterHelper.TryParse(this, msg, out var state))
			{
				switch (state)
				{
				// Restarts from zero and stays paused; the loop then moves it forward with Seek
				// messages.
				case XAMLTitleState.Start:
				case XAMLTitleState.Reset:
					CurrentStoryboard?.Begin(UserControl, isControllable: true);
					CurrentStoryboard?.Pause(UserControl);
					CurrentStoryboard?.SeekAlignedToLastTick(UserControl, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
					break;
				case XAMLTitleState.Stop:
					CurrentStoryboard?.Stop(UserControl);
					break;
				case XAMLTitleState.Pause:
					CurrentStoryboard?.Pause(UserControl);
					break;
				// Shuts down the dispatcher, which ends the PushFrame in PumpMessage, then tears
				// the window down. After this Send does nothing because HwndSource is null.
				case XAMLTitleState.Destory:
					try
					{
						dispatcher.InvokeShutdown();
					}
					catch
					{
					}
					HwndSource.RootVisual = null;
					HwndSource.Dispose();
					HwndSource = null;
					break;
				case XAMLTitleState.EnumProperties:
					GetAllProperties();
					break;
				// lParam points to a UTF-16 string owned by the sender, holding a JSON array of
				// property objects.
				case XAMLTitleState.SetProperty:
				{
					string json = Marshal.PtrToStringUni(lParam);
					SetProperty(json);
					break;
				}
				case XAMLTitleState.EnumCommand:
					CommandListJson = QueryCommandListJson(QueryCommandList());
					break;
				// lParam is the destination pixel buffer, filled after the bitmap is re-rendered.
				case XAMLTitleState.Refresh:
					RenderVisual();
					CopyData(lParam);
					break;
				case XAMLTitleState.GetDuration:
					DurationTS = InnerMaxDuration;
					break;
				// lParam carries the flag itself, 1 for on, rather than a pointer.
				case XAMLTitleState.SetLoop:
					enableLoop = lParam.ToInt32() == 1;
					break;
				// lParam points to an 8-byte count of milliseconds written by SeekTo.
				case XAMLTitleState.Seek:
				{
					TimeSpan ts = TimeSpan.FromMilliseconds(Marshal.ReadInt64(lParam));
					CurrentStoryboard?.SeekAlignedToLastTick(UserControl, ts, TimeSeekOrigin.BeginTime);
					break;
				}
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Runs on the dispatcher thread. Queuing Completed hands the choice between looping and
		/// stopping to CommandFunc on its own thread.
		/// </summary>
		private void Storyboard_Completed(object sender, EventArgs e)
		{
			CurrentTS = null;
			State = XAMLTitleState.Completed;
			cmdQueue.Enqueue(State);
		}

		/// <summary>
		/// Forwards the storyboard's clock position to the renderer in whole milliseconds; a null
		/// time, when the clock is not active, is reported as 0.
		/// </summary>
		private void Storyboard_CurrentTimeInvalidated(object sender, EventArgs e)
		{
			if (!(sender is Storyboard storyboard))
			{
				return;
			}
			CurrentTS = storyboard.GetCurrentTime(UserControl);
			if (CurrentStoryboard != null)
			{
				double milliseconds = 0.0;
				TimeSpan? currentTS = CurrentTS;
				if (currentTS.HasValue)
				{
					milliseconds = currentTS.Value.TotalMilliseconds;
				}
				Renderer?.OnProgress((int)milliseconds);
			}
		}

		/// <summary>
		/// Does nothing before the HwndSource exists or after Destory has disposed it, so requests
		/// made then are dropped.
		/// </summary>
		private void Send(XAMLTitleState state, IntPtr? wParam = null, IntPtr? lParam = null)
		{
			if (HwndSource != null)
			{
				XAMLWinMsgRegisterHelper.Send(this, state, wParam, lParam);
			}
		}

		/// <summary>
		/// Asks the dispatcher thread to render a frame and copy it into data, which must hold
		/// Width*4*Height bytes.
		/// </summary>
		public unsafe void RenderVisual(void* data)
		{
			if (RTBitmap != null && UserControl != null)
			{
				Send(XAMLTitleState.Refresh, null, new IntPtr(data));
			}
		}

		public void RenderVisual(IntPtr data)
		{
			if (RTBitmap != null && UserControl != null)
			{
				Send(XAMLTitleState.Refresh, null, data);
			}
		}

		/// <summary>
		/// Clear is needed because Render draws over whatever the bitmap already holds. With a
		/// transparent background, earlier frames would otherwise show through.
		/// </summary>
		private void RenderVisual()
		{
			if (RTBitmap != null && UserControl != null)
			{
				RTBitmap.Clear();
				RTBitmap.Render(UserControl);
			}
		}

		/// <summary>
		/// The stride is 4 bytes times the width; a 1920x1080 control gives 7680 bytes per row and
		/// 8,294,400 bytes in all. A zero pointer only re-renders, with no copy.
		/// </summary>
		private void CopyData(IntPtr data)
		{
			if (!(data == IntPtr.Zero))
			{
				int stride = (int)(UserControl.Width * 4.0);
				RTBitmap.CopyPixels(Rect, data, stride * Rect.Height, stride);
			}
		}

		/// <summary>
		/// PushFrame keeps this thread processing messages, and with them the hook, until the frame
		/// ends. exitWhenRequested lets the dispatcher shutdown from the Destory handler end it.
		/// </summary>
		private void PumpMessage()
		{
			Func<object, object> action = delegate(object arg)
			{
				var dispatcherFrame = arg as DispatcherFrame;
				if (dispatcherFrame != null)
				{
					return null;
				}
				dispatcherFrame.Continue = true;
				return null;
			};
			DispatcherFrame frame = new DispatcherFrame(exitWhenRequested: true);
			dispatcher.BeginInvoke(DispatcherPriority.Render, action, frame);
			Dispatcher.PushFrame(frame);
		}

		/// <summary>
		/// Body of the STA thread: it builds the title, then stays in PumpMessage until shutdown. A
		/// failure is reported to the Renderer and traced, and setupEvent is signalled.
		/// </summary>
		private void RunFunc()
		{
			bool isSetup = false;
			try
			{
				init = CreateTitle();
				PumpMessage();
			}
			catch (Exception ex)
			{
				if (!isSetup)
				{
					setupEvent.Set();
				}
				Renderer?.OnError(ex);
				Trace.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Body of the pacing thread. Each pass waits for the next frame slot, applies at most one
		/// queued command and has the renderer's buffer filled. It then advances the animation by
		/// one frame unless paused or stopped.
		/// </summary>
		private void CommandFunc()
		{
			Stopwatch stopwatch = new Stopwatch();
			bool wait_paused = false;
			bool wait_stop = false;
			long loop_idx = 1L;
			double position = 0.0;
			// 1000 / 24 ms, one frame at 24 frames per second.
			double frameInterval = 41.666666666666664;
			stopwatch.Start();
			while (Running)
			{
				if (!init)
				{
					Thread.Sleep(300);
					stopwatch.Restart();
					continue;
				}
				// How far the clock has run past the slot for frame loop_idx. With loop_idx 3 and
				// 100 ms elapsed, drift is 100 - 125 = -25, so the thread sleeps 25 ms.
				double drift = stopwatch.ElapsedMilliseconds - frameInterval * loop_idx;
				if (drift < 0.0)
				{
					// Pause resets the stopwatch to 0 while loop_idx keeps its value, so drift
					// turns strongly negative; it is clamped to an 80 ms nap.
					if (wait_paused && drift < -1000.0)
					{
						drift = -80.0;
					}
					Thread.Sleep(-(int)drift);
				}
				else if (drift > frameInterval * 2000.0)
				{
					loop_idx = 1L;
					stopwatch.Restart();
				}
				// At most one command is taken per pass, so a burst of calls is spread over
				// several frames.
				XAMLTitleState? command = null;
				if (cmdQueue.Count > 0)
				{
					// The queue holds boxed XAMLTitleState values, which unbox into the nullable.
					command = (cmdQueue.Dequeue() as XAMLTitleState?);
				}
				if (command.HasValue)
				{
					switch (command.Value)
					{
					case XAMLTitleState.Destory:
						break;
					case XAMLTitleState.Pause:
						wait_paused = true;
						stopwatch.Reset();
						Renderer?.OnStateChanged(XAMLTitleState.Pause);
						break;
					case XAMLTitleState.Resume:
						Renderer?.OnStateChanged(XAMLTitleState.Start);
						wait_paused = false;
						stopwatch.Start();
						loop_idx = 1L;
						break;
					// Stops the storyboard first so the Start or Reset message begins it afresh,
					// and rewinds the frame counter and position to zero.
					case XAMLTitleState.Start:
					case XAMLTitleState.Reset:
						Send(XAMLTitleState.Stop);
						stopwatch.Restart();
						loop_idx = 1L;
						position = 0.0;
						wait_paused = false;
						wait_stop = false;
						Send(command.Value);
						Renderer?.OnStateChanged(State);
						break;
					// Without looping, the time stops advancing but the held last frame is still
					// rendered every 200 ms. With looping, playback seeks back to zero and carries
					// on.
					case XAMLTitleState.Completed:
						position = 0.0;
						wait_stop = !enableLoop;
						if (wait_stop)
						{
							stopwatch.Stop();
							Renderer?.OnStateChanged(XAMLTitleState.Completed);
						}
						else
						{
							SeekTo(TimeSpan.Zero);
							Renderer?.OnStateChanged(XAMLTitleState.Start);
						}
						break;
					}
				}
				// A null pointer from the renderer skips this frame's rendering but not its time
				// step.
				IntPtr? renderPtr = Renderer?.CreateRenderPtr();
				if (renderPtr.HasValue)
				{
					RenderVisual(renderPtr.Value);
					Renderer?.OnRenderFinshied(renderPtr.Value);
				}
				if (wait_paused || wait_stop)
				{
					Thread.Sleep(200);
					continue;
				}
				// position stays a double, so the fraction of each 41.67 ms step is kept between
				// frames and is only cut off when SeekTo converts to whole milliseconds.
				loop_idx++;
				position += frameInterval;
				SeekTo(TimeSpan.FromMilliseconds(position));
			}
		}

		/// <summary>
		/// Starts both threads once; a second call while Running returns at once. The title thread
		/// must be STA for WPF, and both are background threads so they do not keep the process
		/// alive.
		/// </summary>
		public void Setup()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					return;
				}
				Running = true;
				State = XAMLTitleState.Setup;
				titleThread = new Thread(RunFunc);
				titleThread.IsBackground = true;
				titleThread.SetApartmentState(ApartmentState.STA);
				titleThread.Start();
				loopThread = new Thread(CommandFunc);
				loopThread.IsBackground = true;
				loopThread.Start();
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Clears Running, which also ends CommandFunc's loop, and sends Destory so the dispatcher
		/// thread shuts down. It then waits up to one second on each live thread and traces the
		/// time taken. Exceptions while joining are swallowed.
		/// </summary>
		public void Cleanup()
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					Running = false;
					State = XAMLTitleState.Destory;
					Send(State);
					try
					{
						if (titleThread.IsAlive && titleThread.Join(1000))
						{
							titleThread.Abort();
						}
					}
					catch
					{
					}
					try
					{
						if (loopThread.IsAlive && loopThread.Join(1000))
						{
							loopThread.Abort();
						}
					}
					catch
					{
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
				stopwatch.Stop();
				Trace.WriteLine("Cleanup timeused" + stopwatch.Elapsed);
			}
		}

		/// <summary>
		/// Like Resume, Reset, Stop and Pause, this only records the state and queues it for
		/// CommandFunc's next pass. The call is ignored when not Running.
		/// </summary>
		public void Start()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					State = XAMLTitleState.Start;
					cmdQueue.Enqueue(State);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Truncates to whole milliseconds and passes them in an 8-byte unmanaged buffer. The
		/// buffer is freed as soon as Send returns, so the hook must have read it by then.
		/// </summary>
		public void SeekTo(TimeSpan ts)
		{
			IntPtr buffer = IntPtr.Zero;
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					long milliseconds = (long)ts.TotalMilliseconds;
					buffer = Marshal.AllocHGlobal(8);
					Marshal.WriteInt64(buffer, milliseconds);
					Send(XAMLTitleState.Seek, null, buffer);
				}
			}
			finally
			{
				if (buffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(buffer);
				}
				Monitor.Exit(this);
			}
		}

		public void Resume()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					State = XAMLTitleState.Resume;
					cmdQueue.Enqueue(State);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void Reset()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					State = XAMLTitleState.Reset;
					cmdQueue.Enqueue(State);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void Stop()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					State = XAMLTitleState.Stop;
					cmdQueue.Enqueue(State);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void Pause()
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					State = XAMLTitleState.Pause;
					cmdQueue.Enqueue(State);
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Reads CommandListJson right after Send, relying on the hook having filled it during the
		/// call. An empty string means not running or no storyboards.
		/// </summary>
		public string GetCommandList()
		{
			try
			{
				Monitor.Enter(this);
				if (!Running)
				{
					return "";
				}
				Send(XAMLTitleState.EnumCommand);
				return CommandListJson ?? "";
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Sends Stop directly, picks the storyboard for the event and queues Start, so the loop
		/// begins that storyboard from zero. TransitionIn selects storyboardOut when there is one,
		/// else storyboardIn; TransitionOut selects storyboardIn; other ids keep the current one.
		/// Unlike the other commands it does not check Running.
		/// </summary>
		public void SendCommand(int id)
		{
			try
			{
				Monitor.Enter(this);
				Send(XAMLTitleState.Stop);
				GraphicsEventType graphicsEventType = (GraphicsEventType)id;
				if (graphicsEventType == GraphicsEventType.TransitionIn)
				{
					CurrentStoryboard = storyboardOut ?? storyboardIn;
				}
				else if (graphicsEventType == GraphicsEventType.TransitionOut)
				{
					CurrentStoryboard = storyboardIn;
				}
				State = XAMLTitleState.Start;
				cmdQueue.Enqueue(State);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Returns a JSON array of the TitleElementProperty entries gathered by the EnumProperties
		/// handler during Send.
		/// </summary>
		public string EnumElementProps()
		{
			try
			{
				Monitor.Enter(this);
				TitleElementProperties.Clear();
				Send(XAMLTitleState.EnumProperties);
				if (TitleElementProperties != null)
				{
					return JsonConvert.SerializeObject(TitleElementProperties);
				}
				return "";
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		/// <summary>
		/// Without forceUpdate the value is only stored in tempProperies. With forceUpdate the
		/// value is added, then every pending value is sent at once as a JSON array and the pending
		/// set empties. An empty element with forceUpdate flushes the pending values without adding
		/// one.
		/// </summary>
		public void SetProperty(string element, string property, string value, bool forceUpdate)
		{
			try
			{
				Monitor.Enter(this);
				if (Running)
				{
					Action queueProperty = delegate
					{
					    var key = element + "_" + property;
					    var propData = new TempPropData()
					    {
					        element = element,
					        property = property,
					        value = value
					    };
					    if (tempProperies.ContainsKey(key))
					    {
					        tempProperies[key] = propData;
					    }
					    else
					    {
					        tempProperies.Add(key, propData);
					    }
					};
					// Each flushed entry carries forceUpdate 1; clearing here means each value is
					// sent only once.
					Func<JArray> takePendingProperties = delegate
					{
					    JArray jArray = new JArray();
					    foreach (KeyValuePair<string, TempPropData> tempProperty in tempProperies)
					    {
						    JObject jObject = new JObject();
						    jObject["element"] = tempProperty.Value.element;
						    jObject["property"] = tempProperty.Value.property;
						    jObject["value"] = tempProperty.Value.value;
						    jObject["forceUpdate"] = 1;
						    jArray.Add(jObject);
					    }
					    tempProperies.Clear();
					    return jArray;
					};
					if (!forceUpdate)
					{
						queueProperty();
						return;
					}
					if (string.IsNullOrEmpty(element) && forceUpdate)
					{
					    // The UTF-16 copy is freed right after Send, so the SetProperty handler
					    // must consume it within that call.
					    var jsonPtr = Marshal.StringToCoTaskMemUni(JsonConvert.SerializeObject(takePendingProperties()));
					    Send(XAMLTitleState.SetProperty, null, jsonPtr);
					    Marshal.FreeCoTaskMem(jsonPtr);
					}
					else
					{
						queueProperty();
					    var jsonPtr = Marshal.StringToCoTaskMemUni(JsonConvert.SerializeObject(takePendingProperties()));
					    Send(XAMLTitleState.SetProperty, null, jsonPtr);
					    Marshal.FreeCoTaskMem(jsonPtr);
					}
				}
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		private static bool CheckPropertyValidate(Visual myVisual, FrameworkElement rs, string key, string value)
		{
			bool result = true;
			int childrenCount = VisualTreeHelper.GetChildrenCount(myVisual);
			for (int i = 0; i < childrenCount; i++)
			{
				if (!(VisualTreeHelper.GetChild(myVisual, i) is FrameworkElement myElement))
				{
					continue;
				}
				LocalValueEnumerator localValueEnumerator = myElement.GetLocalValueEnumerator();
				while (localValueEnumerator.MoveNext() && result)
				{
					BindingExpression bindingExpression = myElement.GetBindingExpression(localValueEnumerator.Current.Property);
					if (bindingExpression != null && bindingExpression.ResolvedSource as FrameworkElement == rs && bindingExpression.ResolvedSourcePropertyName.CompareTo(key) == 0)
					{
						Type propertyType = bindingExpression.TargetProperty.PropertyType;
						try
						{
							Convert.ChangeType(value, Activator.CreateInstance(propertyType).GetType());
						}
						catch (Exception)
						{
							result = false;
						}
						break;
					}
				}
				if (result)
				{
					result = CheckPropertyValidate(myElement, rs, key, value);
				}
			}
			return result;
		}

		/// <summary>
		/// Only a Grid as the control's Content is walked; any other root yields no properties.
		/// </summary>
		private void GetAllProperties()
		{
			if (UserControl != null && UserControl.Content is Grid parent)
			{
				EnumProperies(parent);
			}
		}

		/// <summary>
		/// Recurses into nested panels and records text blocks and images that have a bitmap
		/// source. Values waiting in tempProperies replace the live ones, so callers see what the
		/// next flush will apply. Fill always reports the live value.
		/// </summary>
		private void EnumProperies(Panel parent)
		{
			if (parent == null)
			{
				return;
			}
			foreach (object child in parent.Children)
			{
				if (child.GetType().IsSubclassOf(typeof(Panel)))
				{
					Panel childPanel = child as Panel;
					EnumProperies(childPanel);
					continue;
				}
				TextBlockDesign textBlockDesign = child as TextBlockDesign;
				TextBlock textBlock = child as TextBlock;
				Image image = child as Image;
				string name = null;
				string content = null;
				string fontStyle = null;
				string fontFamily = null;
				string fontWeight = null;
				string fontSize = null;
				string fill = null;
				SolidColorBrush solidColorBrush = null;
				if (textBlockDesign != null)
				{
					name = textBlockDesign.Name;
					content = textBlockDesign.Text;
					solidColorBrush = (textBlockDesign.Fill as SolidColorBrush);
					fontStyle = textBlockDesign.FontStyle.ToString();
					fontFamily = textBlockDesign.FontFamily.ToString();
					// Weight as its OpenType number, e.g. 700 for Bold, the form SetProperty
					// expects back.
					fontWeight = $"{textBlockDesign.FontWeight.ToOpenTypeWeight()}";
					fontSize = $"{textBlockDesign.FontSize}";
					if (solidColorBrush != null)
					{
						byte a = solidColorBrush.Color.A;
						byte r = solidColorBrush.Color.R;
						byte g = solidColorBrush.Color.G;
						byte b = solidColorBrush.Color.B;
						// Packs the colour as a signed ARGB int. A 0xFF, R 0x10, G 0x20, B 0x30
						// gives 0xFF102030, written as -15720400, which SetProperty unpacks with
						// shifts and masks.
						fill = $"{(a << 24) | (r << 16) | (g << 8) | b}";
					}
				}
				else if (textBlock != null)
				{
					name = textBlock.Name;
					content = textBlock.Text;
					solidColorBrush = (textBlock.Foreground as SolidColorBrush);
					fontStyle = textBlock.FontStyle.ToString();
					fontFamily = textBlock.FontFamily.ToString();
					fontWeight = $"{textBlock.FontWeight.ToOpenTypeWeight()}";
					fontSize = $"{textBlock.FontSize}";
					if (solidColorBrush != null)
					{
						byte a = solidColorBrush.Color.A;
						byte r = solidColorBrush.Color.R;
						byte g = solidColorBrush.Color.G;
						byte b = solidColorBrush.Color.B;
						fill = $"{(a << 24) | (r << 16) | (g << 8) | b}";
					}
				}
				else if (image != null && image.Source is BitmapFrame bitmapFrame)
				{
					name = image.Name;
					content = bitmapFrame.Decoder.ToString();
				}
				if (name != null)
				{
					Func<string, string, string, string> pendingOrDefault = delegate(string element, string property, string def)
					{
						string key = element + "_" + property;
						if (!tempProperies.ContainsKey(key))
						{
							return def;
						}
						return tempProperies[key].value;
					};
					TitleElementProperty titleElementProperty = new TitleElementProperty();
					titleElementProperty.element = name;
					titleElementProperty.properties = new Dictionary<string, string>();
					if (image != null)
					{
						titleElementProperty.properties.Add("Source", pendingOrDefault(name, "Source", content));
						titleElementProperty.type = AnimationPropertyType2.Image;
					}
					else
					{
						titleElementProperty.properties.Add("Text", pendingOrDefault(name, "Text", content));
						titleElementProperty.properties.Add("FontSize", pendingOrDefault(name, "FontSize", fontSize));
						titleElementProperty.properties.Add("FontWeight", pendingOrDefault(name, "FontWeight", fontWeight));
						titleElementProperty.properties.Add("FontFamily", pendingOrDefault(name, "FontFamily", fontFamily));
						titleElementProperty.properties.Add("FontStyle", pendingOrDefault(name, "FontStyle", fontStyle));
						if (fill != null && fill.Length > 0)
						{
							titleElementProperty.properties.Add("Fill", fill);
						}
						titleElementProperty.type = AnimationPropertyType2.TextBlock;
					}
					// A Duration entry appears only for elements animated by storyboardIn.
					if (doubleAnimations.Count > 0 && doubleAnimations.ContainsKey(name))
					{
						DoubleAnimation doubleAnimation = doubleAnimations[name];
						titleElementProperty.properties.Add("Duration", pendingOrDefault(name, "Duration", $"{doubleAnimation.Duration.TimeSpan.TotalMilliseconds}"));
					}
					TitleElementProperties.Add(titleElementProperty);
				}
			}
		}

		/// <summary>
		/// Applies a JSON array of element, property and value objects on the dispatcher thread.
		/// Entries missing element or property, or naming nothing in the control's name scope, are
		/// skipped. A failing setter is reported to the Renderer, and the remaining entries still
		/// run.
		/// </summary>
		private void SetProperty(string json)
		{
			if (string.IsNullOrEmpty(json) || !(JsonConvert.DeserializeObject(json) is JArray jArray) || jArray.Count == 0)
			{
				return;
			}
			foreach (JToken item in jArray)
			{
				if (!(item is JObject jObject))
				{
					continue;
				}
				string element = "";
				string property = "";
				string value = "";
				if (jObject["element"] != null)
				{
					element = jObject["element"].ToString();
				}
				if (jObject["property"] != null)
				{
					property = jObject["property"].ToString();
				}
				if (jObject["value"] != null)
				{
					value = jObject["value"].ToString();
				}
				if (string.IsNullOrEmpty(element) || string.IsNullOrEmpty(property) || value == null || UserControl == null)
				{
					continue;
				}
				object target = UserControl.FindName(element);
				if (target == null || UserControl == null)
				{
					continue;
				}
				try
				{
					// Each as-cast yields null unless the target has that type, so only the
					// matching setter acts.
					SetProperty(target as TextBlockDesign, property, value);
					SetProperty(target as TextBlock, property, value);
					SetProperty(target as Image, property, value);
				}
				catch (Exception error)
				{
					Renderer?.OnError(error);
				}
				// A new Duration restarts storyboardIn so the new length is used, then pauses it
				// at zero to keep it under seek control. A value of 0 or less becomes 1E-05 ms,
				// and a value that does not parse is ignored.
				if (storyboardIn != null && property == "Duration" && doubleAnimations.Count > 0)
				{
					if (!double.TryParse(value, out double duration))
					{
						continue;
					}
					if (duration <= 0.0)
					{
						duration = 1E-05;
					}
					if (doubleAnimations.ContainsKey(element))
					{
						DoubleAnimation doubleAnimation = doubleAnimations[element];
						storyboardIn.Stop(UserControl);
						doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
						storyboardIn.Seek(UserControl, TimeSpan.Zero, TimeSeekOrigin.BeginTime);
						storyboardIn.Begin(UserControl, isControllable: true);
						storyboardIn.Pause(UserControl);
					}
				}
			}
		}

		/// <summary>
		/// Looks the property up by name on the object's runtime type and converts the string for
		/// it; a name the type lacks is ignored. Conversion errors propagate to the caller.
		/// </summary>
		private void SetProperty(object obj, string property, string value)
		{
			if (obj == null)
			{
				return;
			}
			System.Reflection.PropertyInfo propertyInfo = obj.GetType().GetProperty(property);
			if (propertyInfo == null)
			{
				return;
			}
			switch (property)
			{
			case "Text":
			{
				propertyInfo.SetValue(obj, value);
				break;
			}
			// Inverse of the packing in EnumProperies; the shifts and 0xFF masks recover each byte
			// even from a negative number. A plain TextBlock has no Fill property, so this only
			// affects types that declare one.
			case "Fill":
			{
				int argb = Convert.ToInt32(value);
				int alpha = (argb >> 24) & 0xFF;
				int red = (argb >> 16) & 0xFF;
				int green = (argb >> 8) & 0xFF;
				int blue = argb & 0xFF;
				SolidColorBrush newValue = new SolidColorBrush(Color.FromArgb((byte)alpha, (byte)red, (byte)green, (byte)blue));
				propertyInfo.SetValue(obj, newValue);
				break;
			}
			case "FontSize":
			{
				double newValue = Convert.ToDouble(value);
				propertyInfo.SetValue(obj, newValue);
				break;
			}
			case "FontWeight":
			{
				FontWeight newValue = FontWeight.FromOpenTypeWeight(Convert.ToInt32(value));
				propertyInfo.SetValue(obj, newValue);
				break;
			}
			// Any text other than "Italic" or "Oblique" gives Normal.
			case "FontStyle":
			{
				System.Windows.FontStyle newValue = System.Windows.FontStyles.Normal;
				if (value == "Italic")
				{
					newValue = System.Windows.FontStyles.Italic;
				}
				else if (value == "Oblique")
				{
					newValue = System.Windows.FontStyles.Oblique;
				}
				propertyInfo.SetValue(obj, newValue);
				break;
			}
			case "FontFamily":
			{
				FontFamily newValue = new FontFamily(value);
				propertyInfo.SetValue(obj, newValue);
				break;
			}
			// The value is a relative or absolute URI, and the image shows the decoder's first
			// frame.
			case "Source":
			{
				BitmapDecoder bitmapDecoder = BitmapDecoder.Create(new Uri(value, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
				if (bitmapDecoder != null)
				{
					propertyInfo.SetValue(obj, bitmapDecoder.Frames[0]);
				}
				break;
			}
			}
		}

		/// <summary>
		/// Two storyboards give both transitions, one gives only TransitionIn, and none gives an
		/// empty list.
		/// </summary>
		private List<TitleCommand> QueryCommandList()
		{
			List<TitleCommand> list = new List<TitleCommand>();
			if (storyboardOut != null)
			{
				TitleCommand transitionIn = new TitleCommand
				{
					commandId = GraphicsEventType.TransitionIn,
					friendlyName = "进入动画"
				};
				TitleCommand transitionOut = new TitleCommand
				{
					commandId = GraphicsEventType.TransitionOut,
					friendlyName = "退出动画"
				};
				list.Add(transitionIn);
				list.Add(transitionOut);
			}
			else if (storyboardIn != null)
			{
				TitleCommand transitionIn = new TitleCommand
				{
					commandId = GraphicsEventType.TransitionIn,
					friendlyName = "进入动画"
				};
				list.Add(transitionIn);
			}
			return list;
		}

		/// <summary>
		/// A null or empty list gives an empty string rather than "[]".
		/// </summary>
		private string QueryCommandListJson(List<TitleCommand> list)
		{
			if (list?.Count > 0)
			{
				return JsonConvert.SerializeObject(list);
			}
			return "";
		}

		/// <summary>
		/// Longest Duration among the collected animations, or zero when there are none; durations
		/// of 500 and 1200 ms give 1200 ms.
		/// </summary>
		private TimeSpan InnerMaxDuration
		{
			get
			{
				double maxMilliseconds = 0.0;
				if (doubleAnimations?.Count > 0)
				{
					foreach (KeyValuePair<string, DoubleAnimation> pair in doubleAnimations)
					{
						maxMilliseconds = Math.Max(pair.Value.Duration.TimeSpan.TotalMilliseconds, maxMilliseconds);
					}
				}
				return TimeSpan.FromMilliseconds(maxMilliseconds);
			}
		}

		/// <summary>
		/// Zeroes DurationTS and has the dispatcher thread recompute it during Send; without the
		/// window the result stays zero.
		/// </summary>
		public TimeSpan MaxDuration
		{
			get
			{
				DurationTS = TimeSpan.Zero;
				Send(XAMLTitleState.GetDuration);
				return DurationTS;
			}
		}

		/// <summary>
		/// Not queued: the flag goes straight to the hook and takes effect at the next completion.
		/// </summary>
		public void EnableLoop(bool enable)
		{
			int value = (enable ? 1 : 0);
			Send(XAMLTitleState.SetLoop, null, new IntPtr(value));
		}

		/// <summary>
		/// True once a storyboard has been selected, whether or not it is playing.
		/// </summary>
		public bool HasAnimation()
		{
			return CurrentStoryboard != null;
		}

		/// <summary>
		/// Disposing is the same as calling Cleanup.
		/// </summary>
		public void Dispose()
		{
			Cleanup();
		}

		/// <summary>
		/// A value waiting in tempProperies until the next forced SetProperty.
		/// </summary>
		private class TempPropData
		{
			public string element { get; set; }

			public string property { get; set; }

			public string value { get; set; }
		}
	}
}
