/*
 * Wraps a media player frame provider as a graphics object and drives playback from messages keyed
 * by device id. The constructor registers play, replay, pause, stop, mute and volume handlers with
 * the default messenger. Each handler ignores messages for another DeviceId, updates the repeat
 * and pause state under m_StateLock, then calls the provider. The player is created lazily on the
 * first render, and play requests that arrive earlier are deferred through IsPrevAutoPlay or
 * m_IsPlayingAnimation. When media ends, RepeatBehavior, PlayCompletedType and StopLastFrame
 * choose between looping, counted replays, pausing or hiding, and CustomCountEvent lets a pause
 * sender wait for every addressed object.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using GraphicsEngine.Messaging;
using NortaRix.MediaPlayer;

namespace GraphicsEngine
{
    public class MediaObject : GraphicsObject
    {
        /// <summary>
        /// Owned by this object: created in the constructor, then disposed and set to null in
        /// Dispose, which is why later calls go through null checks.
        /// </summary>
        private VlcVideoFrameProvider3 m_FrameProvider;
        /// <summary>
        /// Passes finished so far in counted-repeat mode; reset to 0 by play, replay, pause, stop
        /// and Source changes.
        /// </summary>
        private int m_RepeatCount;
        /// <summary>
        /// Set on the first render so that CreatePlayer runs only once.
        /// </summary>
        private bool m_IsLoaded;
        /// <summary>
        /// Becomes true in the CreatePlayer ready callback; until then Source changes are not
        /// forwarded to the provider.
        /// </summary>
        private bool m_IsPlayReady;
        /// <summary>
        /// True while playback has been requested; if it is set before the player is ready, the
        /// ready callback starts playback.
        /// </summary>
        private bool m_IsPlayingAnimation;
        /// <summary>
        /// Set by pause requests and by the end of media when RepeatBehavior is -1; a Source change
        /// while it is set opens the new media without playing it.
        /// </summary>
        private bool m_IsPause;
        /// <summary>
        /// Set in Dispose and checked under m_StateLock by the play, replay and pause handlers
        /// after they reset their state.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// A 32-digit hexadecimal GUID without hyphens, fixed for the object's lifetime.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Shared by all instances. It is the auto-play flag for player creation when IsAutoPlay is
        /// null, and it decides whether a Source change starts playback or only opens the media.
        /// </summary>
        public static bool IsGlobalAutoPlay { get; set; }


        /// <summary>
        /// Per-object override of IsGlobalAutoPlay for player creation; null means the global flag
        /// is used.
        /// </summary>
        internal bool? IsAutoPlay { get; set; }

        /// <summary>
        /// Stored in the base property bag; Convert.ToString reads a null value as an empty string,
        /// which the play handlers treat as having no media.
        /// </summary>
        public string Source
        {
            get => Convert.ToString(GetProperty(nameof(Source)).Value);
            set => GetProperty(nameof(Source)).Value = value;
        }

        /// <summary>
        /// Read when media ends: 0 loops endlessly, -1 leaves playback at its end and marks the
        /// object paused, and a positive n plays n passes in total. Play and replay requests start
        /// nothing unless it is greater than -1.
        /// </summary>
        public int RepeatBehavior
        {
            get => Convert.ToInt32(GetProperty(nameof(RepeatBehavior)).Value);
            set => GetProperty(nameof(RepeatBehavior)).Value = value;
        }

        /// <summary>
        /// With PlayCompletedType 0, true keeps the final frame after the last pass, while false
        /// rewinds to the start and pauses there.
        /// </summary>
        public bool StopLastFrame
        {
            get => Convert.ToBoolean(GetProperty(nameof(StopLastFrame)).Value);
            set => GetProperty(nameof(StopLastFrame)).Value = value;
        }


        /// <summary>
        /// Chooses the action after the last counted pass: 2 seeks to the end, pauses and hides the
        /// object, 0 defers to StopLastFrame, and any other value leaves the provider untouched.
        /// </summary>
        public int PlayCompletedType
        {
            get => Convert.ToInt32(GetProperty(nameof(PlayCompletedType)).Value);
            set => GetProperty(nameof(PlayCompletedType)).Value = value;
        }



        /// <summary>
        /// Forwarded to the provider on change; kept separate from the IsGlobalMute value that mute
        /// messages set on the provider.
        /// </summary>
        public bool IsMuted
        {
            get => Convert.ToBoolean(GetProperty(nameof(IsMuted)).Value);
            set => GetProperty(nameof(IsMuted)).Value = value;
        }

        /// <summary>
        /// Defaults to 100 and is forwarded to the provider whenever it changes, even before the
        /// player has loaded.
        /// </summary>
        public int Volume
        {
            get => Convert.ToInt32(GetProperty(nameof(Volume)).Value);
            set => GetProperty(nameof(Volume)).Value = value;
        }

        /// <summary>
        /// When true, every end of media restarts playback and RepeatBehavior is not consulted; it
        /// can only be set inside this class.
        /// </summary>
        public bool IsGlobalRepeatPlay { get; private set; }



        public bool IsOnlyAudio { get; private set; }

        public bool IsAnimationPending => m_IsPlayingAnimation;

        /// <summary>
        /// Guards m_RepeatCount, m_IsPlayingAnimation and m_IsPause, which are changed both by
        /// message handlers and by provider events.
        /// </summary>
        object m_StateLock = new object();


        /// <summary>
        /// Registers all properties before creating the provider, so the provider and the handlers
        /// can read them. An audio-only object does not subscribe to frames and does not announce
        /// itself, so only video objects send the created message and, in Dispose, the disposed
        /// message.
        /// </summary>
        protected MediaObject(GraphicsCompositionBase c,bool isOnlyAudio) : base(c)
        {
            Id = Guid.NewGuid().ToString("N");

            IsOnlyAudio = isOnlyAudio;
            AddProperty(nameof(Source), "");
            AddProperty(nameof(RepeatBehavior), 0);
            AddProperty(nameof(IsMuted), false);
            AddProperty(nameof(Volume), 100);
            AddProperty(nameof(StopLastFrame), false);
            AddProperty(nameof(PlayCompletedType), 0);

            m_FrameProvider = new VlcVideoFrameProvider3(this, c,isOnlyAudio);
            m_FrameProvider.MediaEnded += VlcVideoFrameProvider_MediaEnded;
            m_FrameProvider.StateChanged += M_FrameProvider_StateChanged;

            if (!isOnlyAudio)
            {
                m_FrameProvider.FrameChanged += OnFrameChanged;

                Messenger.Default.Send(this, GraphicsMessagerTokens.MediaObjectCreatedToken);
            }


            // Replay and play messages carry a device id string; pause and stop messages carry an
            // object array whose first two items are the device id and a seek flag.
            Messenger.Default.Register<string>(this, GraphicsMessagerTokens.ReplayAnimationToken, OnRePlayAnimation, false);
            Messenger.Default.Register<string>(this, GraphicsMessagerTokens.PlayAnimationToken, OnPlayAnimation, false);
            Messenger.Default.Register<object[]>(this, GraphicsMessagerTokens.PauseAnimationToken, OnPauseAnimation, false);
            Messenger.Default.Register<object[]>(this, GraphicsMessagerTokens.StopAnimationToken, OnStopAnimation, false);

            // Mute and volume messages carry text of the form "value deviceId".
            Messenger.Default.Register<string>(this, GraphicsMessagerTokens.MuteMediaObjectToken, OnGlobalMuteMedia,false );
            Messenger.Default.Register<string>(this, GraphicsMessagerTokens.VolumeMediaObjectToken, OnGlobalVolume,false);
        }

        private void M_FrameProvider_StateChanged(object sender, NortaRix.MediaPlayer.MediaPlayState e)
        {
        }
        /// <summary>
        /// Passes the handler's Invoke method to the provider so it is called through the
        /// provider's own delegate type; both setters do nothing once the provider has been
        /// disposed and set to null.
        /// </summary>
        public void SetAudioFormatCallBack(AudioFormatCallBackHandler callBack, IntPtr ptr)
        {
            m_FrameProvider?.SetAudioFormatCallBack(callBack.Invoke, ptr);
        }
        public void SetAudioFrameCallBack(AudioFrameCallBackHandler callBack, IntPtr ptr)
        {
            m_FrameProvider?.SetAudioFrameCallBack(callBack.Invoke, ptr);
        }
        public delegate void AudioFormatCallBackHandler(string id, int samplerate, int channels, int format, IntPtr ptr);
        public delegate void AudioFrameCallBackHandler(string id, IntPtr buffer, int bufferLength, int samples, IntPtr ptr);

        /// <summary>
        /// Decides what happens after each pass of the media; ends that arrive after disposal are
        /// ignored.
        /// </summary>
        private void VlcVideoFrameProvider_MediaEnded(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            // Global repeat and RepeatBehavior 0 both clear the state and play again at once.
            if (IsGlobalRepeatPlay)
            {
                lock (m_StateLock)
                {
                    m_IsPlayingAnimation = false;
                    m_RepeatCount = 0;
                    m_IsPause = false;
                }
                m_FrameProvider?.Play(true);
            }
            else
            {
                if (RepeatBehavior == 0)
                {
                    lock (m_StateLock)
                    {
                        m_IsPlayingAnimation = false;
                        m_RepeatCount = 0;
                        m_IsPause = false;
                    }
                    m_FrameProvider?.Play(true);
                }
                else if (RepeatBehavior == -1)
                {
                    lock (m_StateLock)
                    {
                        m_IsPlayingAnimation = false;
                        m_RepeatCount = 0;
                        m_IsPause = true;
                    }
                }
                else//多次播放
                {
                    lock (m_StateLock)
                    {
                        // Example with RepeatBehavior 3: the first two ends raise the count to 1
                        // and 2, fall through and play again; the third end makes it 3, which
                        // finishes playback.
                        m_RepeatCount++;
                        if (m_RepeatCount >= RepeatBehavior)//播放完成
                        {
                            m_IsPlayingAnimation = false;
                            if (PlayCompletedType == 2)
                            {
                                m_FrameProvider?.Pause(MediaPlaySeekType.End);
                                Visible = false;
                            }
                            else if (PlayCompletedType == 0)
                            {
                                if (!StopLastFrame)
				                {
                                    m_FrameProvider?.Pause(MediaPlaySeekType.Start);
				                }								
                            }

                            // Returning here skips the replay below, so the object stays in the
                            // state chosen above.
                            m_IsPause = false;
                            return;
                        }
                    }

                    // Makes the object visible again, so an object hidden by an earlier finish
                    // with PlayCompletedType 2 shows when a new pass starts.
                    Visible = true;
                    m_FrameProvider?.Play(true);
                }
            }
        }

        /// <summary>
        /// Restarts the media through StartPlay on a worker task and blocks the caller until that
        /// call completes or 2000 ms pass.
        /// </summary>
        private void OnRePlayAnimation(string deviceId)
        {
            Console.WriteLine("OnRePlayAnimation");
            // Only messages for this object's DeviceId are acted on; each handler below applies
            // the same check.
            if (deviceId != DeviceId)
            {
                return;
            }

            lock (m_StateLock)
            {
                m_RepeatCount = 0;
                m_IsPlayingAnimation = true;
                m_IsPause = false;

                if (m_IsDisposed)
                {
                    return;
                }
            }

            Visible = true;
            if (RepeatBehavior > -1 && m_FrameProvider != null && !string.IsNullOrEmpty(Source) )
            {
                Console.WriteLine("OnRePlayAnimation 222222222222222");
                // Before the player exists, the request is remembered on the provider through
                // IsPrevAutoPlay and the method returns without waiting.
                if (!m_FrameProvider.IsPlayerReady)
                {
                    m_FrameProvider.IsPrevAutoPlay = true;
                    return;
                }
               

                // Signalled by the continuation of StartPlay, which runs whether that task
                // succeeds or fails, so the wait below ends as soon as the start has finished.
                using (var countdownEvent = new AutoResetEvent(false))
                {
                    if (m_FrameProvider != null)
                    {
                       
                        Task.Factory.StartNew(()=> 
                        {
                            Console.WriteLine("OnRePlayAnimation 3333333333");
                            m_FrameProvider?.StartPlay(Source, false).ContinueWith(task =>
                            {
                                try
                                {                                                              
                                    countdownEvent.Set();
                                }
                                catch
                                {
                                }
                            });
                        });
                      


                        // After 2000 ms without a signal only a trace line is written; the started
                        // task keeps running.
                        var ok = countdownEvent.WaitOne(2000);
                        if (!ok)
                        {
                            Trace.WriteLine("OnRePlayAnimation wait faild");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Resumes or starts playback with Play(false) and returns at once, unlike
        /// OnRePlayAnimation, which restarts through StartPlay and waits.
        /// </summary>
        private void OnPlayAnimation(string deviceId)
        {
            if (deviceId != DeviceId)
            {
                return;
            }

            lock (m_StateLock)
            {
                m_RepeatCount = 0;
                m_IsPlayingAnimation = true;
                m_IsPause = false;

                if (m_IsDisposed)
                {
                    return;
                }
            }

            // When RepeatBehavior is -1 or Source is empty, nothing is played and visibility is
            // not changed.
            if (RepeatBehavior > -1 && m_FrameProvider != null && !string.IsNullOrEmpty(Source) )
            {
               
                Visible = true;
                if (!m_FrameProvider.IsPlayerReady)
                {
                    m_FrameProvider.IsPrevAutoPlay = true;
                    return;
                }


                m_FrameProvider.Play(false);
            }
        }

        /// <summary>
        /// Expects args as [deviceId, seekEnd, optional CustomCountEvent items]; fewer than two
        /// items are ignored. It pauses the provider, seeking to the end when seekEnd is true, then
        /// completes one task on each supplied count event.
        /// </summary>
        private void OnPauseAnimation(object[] args)
        {
            if (args.Length < 2)
            {
                return;
            }

            string deviceId = args[0]?.ToString() ?? "";
            // Compares the text form in lower case, so both a boxed true (which prints "True") and
            // the string "true" count as true.
            bool seekEnd = args[1].ToString().ToLower() == "true";
            if (deviceId != DeviceId)
            {
                return;
            }

            lock (m_StateLock)
            {
                m_RepeatCount = 0;
                m_IsPause = true;

                if (m_IsDisposed)
                {
                    return;
                }
            }

            Visible = true;
            if (!string.IsNullOrEmpty(Source) && m_FrameProvider != null)
            {
                // A HashSet counts an event passed twice only once. AddTask runs before Pause
                // starts, so a sender waiting on the event cannot be released before this object's
                // pause has finished.
                System.Collections.Generic.HashSet<CustomCountEvent> countdownEvents = new System.Collections.Generic.HashSet<CustomCountEvent>();
                foreach (var  arg in args)
                {
                    var countEvent = arg as CustomCountEvent;
                    if (countEvent!=null)
                    {
                        countEvent.AddTask();
                        countdownEvents.Add(countEvent);
                    }
                }
                // The continuation runs whatever the outcome of the pause task, so a failed pause
                // still completes the added tasks.
                m_FrameProvider?.Pause(seekEnd?MediaPlaySeekType.End: MediaPlaySeekType.None).ContinueWith(task =>
                {

                    if (countdownEvents.Count > 0)
                    {
                        foreach (var countEvent in countdownEvents)
                        {
                            try
                            {
                                countEvent.CompleteTask();
                            }
                            catch
                            {
                            }
                        }
                        
                    }
                });
            }
        }

        /// <summary>
        /// Stops playback; args follow the pause layout, and a second item whose text is "true"
        /// makes the provider seek to the start.
        /// </summary>
        private void OnStopAnimation(object[] args)
        {
            if (args.Length < 2)
            {
                return;
            }

            string deviceId = args[0]?.ToString() ?? "";
            // The null-conditional calls make a null second item read as false.
            bool seekStart = args[1]?.ToString()?.ToLower() == "true";
            if (deviceId != DeviceId)
            {
                return;
            }

            lock (m_StateLock)
            {
                m_RepeatCount = 0;
                m_IsPlayingAnimation = false;
                m_IsPause = false;
            }

            // The state above is reset even when there is no media or provider; only the
            // visibility change and the provider call are skipped.
            if (m_FrameProvider == null || string.IsNullOrEmpty(Source))
            {
                return;
            }

            Visible = true;
            m_FrameProvider?.Stop(seekStart);
        }

        private void OnGlobalRepeatPlay(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            try
            {
                string[] parts = content.Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                bool isRepeat = bool.Parse(parts[0]);
                string id = parts[1];

                if (DeviceId != id)
                {
                    return;
                }

                lock (m_StateLock)
                {
                    Visible = true;
                    IsGlobalRepeatPlay = isRepeat;
                    m_RepeatCount = 0;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Applies a global mute flag to the provider. Example: "true dev1" splits into "true" and
        /// "dev1" and mutes the object whose DeviceId is dev1; text that fails to parse or lacks an
        /// id part is dropped by the catch.
        /// </summary>
        private void OnGlobalMuteMedia(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            try
            {
                string[] parts = content.Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                bool isMute = bool.Parse(parts[0]);
                string id = parts[1];

                if (DeviceId != id)
                {
                    return;
                }

                lock (m_StateLock)
                {

                    if (m_FrameProvider != null)
                    {
                        m_FrameProvider.IsGlobalMute = isMute;
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Uses the same format with an integer: "50 dev1" sets the provider's GlobalVolume to 50
        /// for device dev1, and non-numeric values are ignored.
        /// </summary>
        private void OnGlobalVolume(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            try
            {
                string[] parts = content.Split(new string[] { " " }, 2, StringSplitOptions.RemoveEmptyEntries);
                int volume = int.Parse(parts[0]);
                string id = parts[1];

                if (DeviceId != id)
                {
                    return;
                }

                lock (m_StateLock)
                {

                    if (m_FrameProvider != null)
                    {
                        m_FrameProvider.GlobalVolume = volume;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unregisters from the messenger first so that no further messages reach the object, then
        /// flags disposal and, for video objects, announces it to match the creation message. The
        /// provider is detached from its frame and end events before it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Messenger.Default.Unregister(this);
            m_IsDisposed = true;

            if (!IsOnlyAudio)
            {
                Messenger.Default.Send(this, GraphicsMessagerTokens.MediaObjectDiposedToken);
            }

            m_IsPlayingAnimation = false;
            base.Dispose(disposing);

            if (m_FrameProvider != null)
            {
                m_FrameProvider.FrameChanged -= OnFrameChanged;
                m_FrameProvider.MediaEnded -= VlcVideoFrameProvider_MediaEnded;
                m_FrameProvider.Dispose();
                m_FrameProvider = null;
            }
        }

        /// <summary>
        /// Frames that arrive after disposal are disposed here instead of being drawn; other
        /// non-null frames go to OnRenderVideo.
        /// </summary>
        private void OnFrameChanged(GraphicsBitmapResource bitmap)
        {
            if (IsDisposed)
            {
                bitmap?.Dispose();
                return;
            }

            if (bitmap == null)
            {
                return;
            }

            OnRenderVideo(bitmap);
        }

        /// <summary>
        /// Hook for derived types; this base implementation ignores the frame.
        /// </summary>
        protected virtual void OnRenderVideo(GraphicsBitmapResource bitmap)
        {

        }

        /// <summary>
        /// Asks the provider, through the graphics dispatcher, to build the player for Source. The
        /// ready callback plays at once if a play request came in while loading, marks the player
        /// ready and, for video, requests a re-render.
        /// </summary>
        protected void CreatePlayer()
        {

            if (m_FrameProvider != null)
            {

                GraphicsDispatcher.Current.BeginInvoke(a =>
                {
                    // The auto-play flag passed below is IsAutoPlay when it has a value, otherwise
                    // the shared IsGlobalAutoPlay.
                    m_FrameProvider?.CreatePlayer(Source, () =>
                    {
                        lock (m_Lock)
                        {
                            if (m_IsPlayingAnimation)
                            {
                                m_FrameProvider?.Play(false);
                            }
                            m_IsPlayReady = true;
                        }
                        if (!IsOnlyAudio)
                        {
                            Invalidate(InvalidatedType.Render);

						}
                    }, IsAutoPlay.HasValue?IsAutoPlay.Value: IsGlobalAutoPlay);
                });
            }
        }

        /// <summary>
        /// The first render starts player creation, and later renders skip that step because
        /// m_IsLoaded stays true; nothing is rendered after disposal.
        /// </summary>
        protected override void OnRender(GraphicsContext ctx)
        {
            if (IsDisposed)
            {
                return;
            }

            if (!m_IsLoaded)
            {
                m_IsLoaded = true;
                CreatePlayer();
            }
            base.OnRender(ctx);
        }

        /// <summary>
        /// Source and RepeatBehavior changes are handled only after the first render or for
        /// audio-only objects, and a Source change only once the player is ready; mute and volume
        /// are always forwarded.
        /// </summary>
        protected override void OnPropertyChanged(GraphicsPropertyEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (IsDisposed)
            {
                return;
            }

            if (m_IsLoaded || IsOnlyAudio)
            {
                if (e.Property.Name == nameof(Source) && m_IsPlayReady)
                {
                    m_RepeatCount = 0;
                    // With global auto-play, a paused object only opens the new media while any
                    // other starts it; m_IsPlayingAnimation becomes true only if the path names an
                    // existing file.
                    if (IsGlobalAutoPlay)
                    {
                        if (m_IsPause)
                        {
                            m_IsPlayingAnimation = false;
                            m_FrameProvider?.Open(Source, false);
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(Source) && File.Exists(Source))
                            {
                                m_IsPlayingAnimation = true;
                            }
                            m_FrameProvider?.StartPlay(Source, false);
                        }
                    }
                    else
                    {
                        // Without global auto-play, the new media is opened but not played.
                        m_IsPlayingAnimation = false;
                        m_FrameProvider?.Open(Source, false);
                    }
                }
                else if (e.Property.Name == nameof(RepeatBehavior))
                {
                    lock (m_StateLock)
                    {
                        // Switching to endless looping while not paused starts playback at once
                        // and restarts the pass count.
                        if (!m_IsPause && RepeatBehavior == 0)
                        {
                            m_RepeatCount = 0;
                            m_FrameProvider?.Play(false);
                        }
                    }
                }
            }

            if (e.Property.Name == nameof(IsMuted))
            {
                lock (m_StateLock)
                {
                    if (m_FrameProvider != null)
                    {
                        m_FrameProvider.IsMuted = IsMuted;
                    }
                }
            }
            else if (e.Property.Name == nameof(Volume))
            {
                lock (m_StateLock)
                {
                    if (m_FrameProvider != null)
                    {
                        m_FrameProvider.Volume = Volume;
                    }
                }
            }
        }

        /// <summary>
        /// These internal shortcuts run the message handlers with this object's own DeviceId, so
        /// they pass through the same checks as a message would.
        /// </summary>
        internal void RePlay()
        {
            OnRePlayAnimation(DeviceId);
        }

        internal void Play()
        {
            OnPlayAnimation(DeviceId);
        }

        internal void Pause(bool seekEnd)
        {
            // seekEnd is boxed into the args array, and OnPauseAnimation reads it back through
            // ToString.
            OnPauseAnimation(new object[] { DeviceId, seekEnd });
        }


    }

    /// <summary>
    /// Counts outstanding tasks and sets a manual-reset event when the count drops to 0. Example:
    /// two AddTask calls give a count of 2; the first CompleteTask leaves 1, the second reaches 0
    /// and sets the event, and Wait then returns true.
    /// </summary>
    public sealed class CustomCountEvent : IDisposable
    {


        /// <summary>
        /// Nothing in this class resets it, so once the count has reached 0, later Wait calls
        /// return true at once.
        /// </summary>
        private readonly ManualResetEventSlim _completionEvent = new ManualResetEventSlim(false);
        private long _remainingTasks;


        /// <summary>
        /// 获取剩余任务数
        /// </summary>
        public long CurrentCount => Interlocked.Read(ref _remainingTasks);

        /// <summary>
        /// 增加任务计数
        /// </summary>

        public void AddTask()
        {
            Interlocked.Increment(ref _remainingTasks);
        }

        /// <summary>
        /// 完成一个任务
        /// </summary>
        public void CompleteTask()
        {
            // Only the decrement that reaches exactly 0 sets the event; without a prior AddTask
            // the count goes to -1 and nothing is signalled.
            if (Interlocked.Decrement(ref _remainingTasks) == 0)
            {

                _completionEvent.Set();
            }
        }

        /// <summary>
        /// 等待所有任务完成
        /// </summary>
        /// <param name="ms">
        /// 等待ms </param>
        public bool Wait(int ms)
        {
            // Returns false if the count has not reached 0 within ms milliseconds.
            return _completionEvent.Wait(ms);
        }

        /// <summary>
        /// Zeroes the count and disposes the event; any exception during disposal is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _remainingTasks = 0;

                _completionEvent?.Dispose();
            }
            catch
            {
            }
        }
    }

}
