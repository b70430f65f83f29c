/*
 * Drives a composition's timing: external calls to Tick raise ClockTick, and also FrameTick while
 * the clock is running. Play, Pause and Replay change the running state, drive the composition's
 * storyboards outside design mode, and raise RunningChanged. The media methods send play, pause,
 * stop and replay requests through the default Messenger, tagged with the device id taken at
 * construction. A background timer, started in the constructor, sends a render request roughly 24
 * times a second; a lock-guarded flag skips a tick if the previous send has not finished. Dispose
 * stops that timer and drops the composition.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using GraphicsEngine.Messaging;

 
namespace GraphicsEngine
{
    public class GraphicsClock
    {   
        /// <summary>
        /// Copied from the composition's device in the constructor; every message this clock sends
        /// carries it so that only that device's listeners act on it.
        /// </summary>
        internal string DevideId { get; private set; } 
        internal bool IsDesignMode { get; private set; } 
        private GraphicsRational m_FPS;
        /// <summary>
        /// Derived from the frame rate by ToInterval; the render timer below does not use it.
        /// </summary>
        private int m_Interval;
        private FrameTickEventHandler FrameTickEvent;
        private ClockTickEventHandler ClockTickEvent;
        private RunningChangedEventHandler RunningChangedEvent;
        private ClockRestartEventHandler ClockRestartEvent;

        
        private GraphicsComposition m_Composition;
        private bool m_Running;
        private System.Timers.Timer m_VideoFrameTimer;
        private bool m_IsPause = false; 
        /// <summary>
        /// True while a render message is being sent; read and written only under frameGuardLock,
        /// so overlapping timer callbacks can see that a send is under way.
        /// </summary>
        private bool isFrameRuinng = false;
        private readonly object frameGuardLock = new object();

        public bool Running
        {
            get
            {
                return this.m_Running;
            }
        }

        public GraphicsRational FPS
        {
            get
            {
                return this.m_FPS;
            }
        }

        public int Interval
        {
            get
            {
                return this.m_Interval;
            }
        }

        public event FrameTickEventHandler FrameTick
        {
            add
            {
                // Handlers are kept in private delegate fields that are combined and removed by
                // hand; the On methods below invoke these fields directly.
                this.FrameTickEvent = (FrameTickEventHandler)Delegate.Combine(this.FrameTickEvent, value);
            }
            remove
            {
                this.FrameTickEvent = (FrameTickEventHandler)Delegate.Remove(this.FrameTickEvent, value);
            }
        }

        public event ClockTickEventHandler ClockTick
        {
            add
            {
                this.ClockTickEvent = (ClockTickEventHandler)Delegate.Combine(this.ClockTickEvent, value);
            }
            remove
            {
                this.ClockTickEvent = (ClockTickEventHandler)Delegate.Remove(this.ClockTickEvent, value);
            }
        }

        public event RunningChangedEventHandler RunningChanged
        {
            add
            {
                this.RunningChangedEvent = (RunningChangedEventHandler)Delegate.Combine(this.RunningChangedEvent, value);
            }
            remove
            {
                this.RunningChangedEvent = (RunningChangedEventHandler)Delegate.Remove(this.RunningChangedEvent, value);
            }
        }

        public event ClockRestartEventHandler ClockRestart
        {
            add
            {
                this.ClockRestartEvent = (ClockRestartEventHandler)Delegate.Combine(this.ClockRestartEvent, value);
            }
            remove
            {
                this.ClockRestartEvent = (ClockRestartEventHandler)Delegate.Remove(this.ClockRestartEvent, value);
            }
        }
        internal GraphicsEventType GraphicsEventType { get; set; }
         
        internal string DataName { get; set; }
        protected virtual void OnFrameTick()
        {
             
            // Handlers run only when at least one is attached, and they receive empty event
            // arguments.
            if (FrameTickEvent != null)
                this.FrameTickEvent(this, EventArgs.Empty);
        }

        protected virtual void OnRunningChanged()
        {
            if (RunningChangedEvent != null)
                this.RunningChangedEvent(this, EventArgs.Empty);
        }

        protected virtual void OnClockTick()
        {
            if (ClockTickEvent != null)
                this.ClockTickEvent(this, EventArgs.Empty);
        }

        protected virtual void OnClockRestart()
        {
            if (ClockRestartEvent != null)
                this.ClockRestartEvent(this, EventArgs.Empty);
        }

        public void Restart()
        {
            // Raises ClockRestart only; the running and paused flags are left as they are.
            OnClockRestart();
        }

        public void Tick()
        {
            // ClockTick fires on every call, but FrameTick fires only while running, so Pause
            // stops frame ticks without stopping clock ticks.
            this.OnClockTick();
            if (this.m_Running)
            {
                this.OnFrameTick();
            }
        }


        public void Replay()
        {

            // Outside design mode the composition's storyboards are replayed; in design mode only
            // the flags change and the event is raised.
            if (!IsDesignMode)
            { 
                this.m_IsPause = false;
                this.m_Composition?.ReplayStoryBoard();
            }
            this.m_Running = true;
            this.m_IsPause = false;
            this.OnRunningChanged();
        }

        public void Pause()
        {
            if (!IsDesignMode)
            {
                // Outside design mode, storyboards held by the composition are cleared before the
                // clock is marked as stopped and paused.
                this.m_Composition?.ClearHodingStoryBoard();
            }
            this.m_Running = false;
            this.m_IsPause = true;
            this.OnRunningChanged();
        }

        public void Play()
        {
            if (!IsDesignMode)
            {
                this.m_Composition?.PlayStoryBoard();
            }
            this.m_Running = true;
            this.m_IsPause = false;
            this.OnRunningChanged();
        }

   

        /// <summary>
        /// In design mode, global autoplay is switched on first; the play request is then broadcast
        /// for this device id.
        /// </summary>
        public void PlayMedia()
        {
            if (this.IsDesignMode)
            {
                MediaObject.IsGlobalAutoPlay = true;
            }
            Messenger.Default.Send<string>(this.DevideId, GraphicsMessagerTokens.PlayAnimationToken);
        }

        public async Task<bool> PauseMedia(bool seekEnd) {

    
            if (this.IsDesignMode)
            {
                MediaObject.IsGlobalAutoPlay = false;
            }

            // The countdown object travels in the message, so receivers get the same instance, and
            // it is disposed once the wait below ends.
            using (CustomCountEvent countdownEvent = new CustomCountEvent())
            {
                Messenger.Default.Send<object[]>(new object[] { this.DevideId, seekEnd, countdownEvent }, GraphicsMessagerTokens.PauseAnimationToken);
                // The wait runs on a separate task: it spins for up to 200 ms until the count is
                // above zero, then waits up to 1000 ms more, so a call takes at most about 1.2
                // seconds.
                await Task.Factory.StartNew<bool>(() => {
                    SpinWait.SpinUntil(() => {
                        return countdownEvent.CurrentCount > 0;
                    }, 200);
                    return countdownEvent.Wait(1000);
                });
            }
            return false;
        }

       /// <summary>
       /// Starts the asynchronous pause and returns true at once, without waiting for the pause to
       /// complete.
       /// </summary>
       public  bool PauseMedia()
        {

            PauseMedia(false).ConfigureAwait(false);
            return true;
        }

        public void StopMedia(bool seekEnd)
        {
            // Sends the device id and the seekEnd flag; unlike play and pause, it never changes
            // global autoplay.
            Messenger.Default.Send<object [] >(new object[] { this.DevideId, seekEnd }, GraphicsMessagerTokens.StopAnimationToken);
        }
        public void StopMedia()
        {
            StopMedia(false);

        }
        public void ReplayMedia()
        {
            // In design mode, autoplay is turned on and replay is always sent, and the method
            // returns early.
            if (this.IsDesignMode)
            {
                MediaObject.IsGlobalAutoPlay = true;
                Messenger.Default.Send<string>(this.DevideId, GraphicsMessagerTokens.ReplayAnimationToken);
                return;
            }
           

            if (!this.IsDesignMode)
            {
                // Outside design mode, replay is not sent when this clock's event type is
                // TransitionOut.
                if (this.GraphicsEventType != GraphicsEventType.TransitionOut)
                {
                    Messenger.Default.Send<string>(this.DevideId, GraphicsMessagerTokens.ReplayAnimationToken);
                }

               
            }
        }
        
        internal void Dispose()
        {

            // Dropping the composition reference first means later Play, Pause or Replay calls
            // skip the storyboard calls through the null-conditional operator.
            this.m_Composition = null;
            if (m_VideoFrameTimer != null)
            {
                // The handler is detached before the timer is disposed and cleared; the null check
                // in the handler then stops any callback that is already running.
                this.m_VideoFrameTimer.Elapsed -= M_VideoFrameTimer_Elapsed;
                this.m_VideoFrameTimer.Dispose();
                this.m_VideoFrameTimer = null;
            }
        }
        public GraphicsClock(GraphicsRational fps, GraphicsComposition composition)
        {
            this.m_Composition = composition;

            // The composition must not be null, because its device id and design-mode flag are
            // read here; the clock starts out running.
            this.DevideId = composition.Device.DeviceId;
            this.IsDesignMode = composition.IsDesignMode;
            this.m_Running = true;
            this.m_FPS = fps;
            this.m_Interval = fps.ToInterval();

            this.m_VideoFrameTimer = new System.Timers.Timer();
            // 1000 / 24 gives about 41.67 ms, so render requests go out about 24 times a second
            // whatever frame rate was passed in.
            this.m_VideoFrameTimer.Interval = 1000.0 / 24;
            this.m_VideoFrameTimer.AutoReset = true;
            this.m_VideoFrameTimer.Elapsed += M_VideoFrameTimer_Elapsed;
            // With AutoReset on and no synchronizing object, Elapsed keeps firing on thread-pool
            // threads until Dispose stops the timer.
            this.m_VideoFrameTimer.Start();
        }


        private void M_VideoFrameTimer_Elapsed(object sender, ElapsedEventArgs e)
        {

            if (this.m_VideoFrameTimer == null)
                return;
            // Checking and setting the flag under one lock means that if a send takes longer than
            // one interval, the next tick returns at once instead of running alongside it.
            lock (this.frameGuardLock)
            {
                if (this.isFrameRuinng)
                    return;

                this.isFrameRuinng = true;
            }
            try
            {
                // Any exception thrown while sending is caught and ignored here, so it does not
                // reach the timer's thread.
                Messenger.Default.Send<string>(this.DevideId, GraphicsMessagerTokens.VideoFrameTimerRenderToken);
            }
            catch
            { 
            }
            finally
            {
                // The flag is reset in finally, so a failed send does not block every later tick.
                lock (this.frameGuardLock)
                {
                    this.isFrameRuinng = false;
                }

            }
        }


        /// <summary>
        /// All four event types use the standard (sender, EventArgs) signature, and the clock
        /// always passes EventArgs.Empty.
        /// </summary>
        public delegate void ClockRestartEventHandler(object sender, EventArgs e);

        public delegate void ClockTickEventHandler(object sender, EventArgs e);
        public delegate void FrameTickEventHandler(object sender, EventArgs e);
        public delegate void RunningChangedEventHandler(object sender, EventArgs e);
    }
}
