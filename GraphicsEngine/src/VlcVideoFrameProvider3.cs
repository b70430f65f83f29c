/*
 * Wraps one library MediaPlayer. Decoded video buffers become device bitmaps handed to
 * FrameChanged, and audio format and buffers go to callbacks registered with a pointer. Local and
 * global volume and mute are combined. CreatePlayer must run first: it builds the player, opens or
 * starts the URL, and only then marks the provider ready, after which Open and StartPlay are
 * accepted. StartPlay, Play and Pause drop overlapping calls through flags held while awaiting.
 * m_IsPause suppresses frames, audio and end notifications. Dispose unhooks the player and
 * listeners and frees the player.
 */
using NortaRix.MediaPlayer;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GraphicsEngine
{

    internal class VlcVideoFrameProvider3 : IDisposable
    {
        /// <summary>
        /// The listener receives a new bitmap it then owns, or null when paused or given an empty
        /// buffer.
        /// </summary>
        internal delegate void FrameChangedHandler(GraphicsBitmapResource bitmap);

        private GraphicsCompositionBase m_Composition;
        /// <summary>
        /// A plain delegate field rather than an event, so Dispose removes each entry from its
        /// invocation list itself.
        /// </summary>
        internal FrameChangedHandler FrameChanged;
        private MediaPlayer m_MediaElement;
        internal event EventHandler MediaEnded;
        internal event EventHandler<MediaPlayState> StateChanged;
        private GraphicsObject _container;
        private string _url;
        /// <summary>
        /// Audio callbacks receive Id first and, last, the pointer registered with them, passed
        /// back unchanged.
        /// </summary>
        private Action<string, int, int, int, IntPtr> m_AudioFormat;
        private Action<string, IntPtr, int, int, IntPtr> m_AudioFrame;
        private IntPtr m_Ptr;
        private IntPtr m_Ptr2;
        internal string Id { get; private set; }
        private bool m_IsOpened;
        private bool m_IsPause;
        /// <summary>
        /// Holds a created bitmap only until it is handed to FrameChanged; Dispose frees it if
        /// still held.
        /// </summary>
        private GraphicsBitmapResource m_LastestVideoFrame;
        private bool _isMuted;
        private bool _isGlobalMute;
        /// <summary>
        /// Both volumes are percentages kept in 0..100; the player gets their product as a
        /// fraction.
        /// </summary>
        private int _volume = 100;
        private int _globalVolume = 100;
        /// <summary>
        /// Set while CreatePlayer runs so a second call returns at once.
        /// </summary>
        private bool _isCreaing;
        private bool _isAutoPlay = false;
        /// <summary>
        /// Reentrancy flags for StartPlay, Pause and Play: each call clears its flag while awaiting
        /// and restores it in finally.
        /// </summary>
        private bool _isCanStartPlay = true;
        private bool _isCanPause = true;
        private bool _isCanPlay = true;
        /// <summary>
        /// Set by CreatePlayer and read under lock(this) by IsPlayerReady.
        /// </summary>
        private bool _isPlayerReady = false;

        internal bool IsMuted
        {
            get => _isMuted;
            // Effective mute is the local or the global flag. While global mute is on, a change
            // here is only stored and applies once global mute is turned off.
            set
            {
                if(_isMuted != value)
                {
                    _isMuted = value;
                    if(_isGlobalMute)
                    {
                        return;
                    }
                    if(!disposed && m_MediaElement is not null)
                    {
                        m_MediaElement.IsMuted = _isMuted;
                    }
                }
            }
        }

        internal bool IsGlobalMute
        {
            get => _isGlobalMute;
            set
            {
                // Turning global mute off unmutes the player only when the local flag is also off.
                _isGlobalMute = value;
                if(!disposed && m_MediaElement is not null)
                {
                    if(_isGlobalMute)
                    {
                        m_MediaElement.IsMuted = true;
                    }
                    else
                    {
                        if(_isMuted)
                        {
                            return;
                        }
                        m_MediaElement.IsMuted = value;
                    }
                }
            }
        }

        internal int Volume
        {
            get => _volume;
            set
            {
                // Out-of-range values are clamped, e.g. 150 becomes 100. With GlobalVolume 50 and
                // Volume 80, the player volume is 0.5 * 0.8 = 0.4.
                value = Math.Max(0, Math.Min(100, value));
                if(_volume != value)
                {
                    _volume = value;
                    if(!disposed && m_MediaElement is not null)
                    {
                        m_MediaElement.Volume = (_globalVolume * 0.01) * (value * 0.01);
                    }
                }
            }
        }

        internal int GlobalVolume
        {
            get => _globalVolume;
            set
            {
                value = Math.Max(0, Math.Min(100, value));
                if(_globalVolume != value)
                {
                    _globalVolume = value;
                    if(!disposed && m_MediaElement is not null)
                    {
                        // Same product as Volume, using the new global value.
                        m_MediaElement.Volume = value * 0.01 * _volume * 0.01;
                    }
                }
            }
        }

        /// <summary>
        /// When true, RenderingVideo is never subscribed, so no frames are produced.
        /// </summary>
        internal bool IsForAudio { get; private set; }

        internal VlcVideoFrameProvider3(GraphicsObject container, GraphicsCompositionBase composition, bool isForAudio = false)
        {
            // The "N" format gives 32 hex digits without hyphens; this Id identifies the provider
            // to the audio callbacks.
            this.Id = Guid.NewGuid().ToString("N");
            _container = container;
            this.IsForAudio = isForAudio;
            m_Composition = composition;
        }

        private void _container_PropertyChanged(object sender, GraphicsPropertyEventArgs e)
        {
            try
            {
                if(e.Property.Name == "Dimensions")
                {
                    if(_container != null && m_MediaElement is not null)
                    {
                        GraphicsVector size = _container.Dimensions;
                    }
                }
            }
            catch { }
        }

        internal bool IsPlayerReady
        {
            get
            {
                lock(this)
                {
                    return _isPlayerReady;
                }
            }
        }

        /// <summary>
        /// CreatePlayer clears this at start and checks it about 200 ms after the first open. An
        /// autoplay request set during creation is honoured then by StartPlay.
        /// </summary>
        internal bool IsPrevAutoPlay { get; set; }

        /// <summary>
        /// async void, so callers can't await it or see its exceptions, and failures are handled
        /// here. isReady lets StartPlay or Open run before the provider is marked ready. action
        /// runs about 100 ms after the open unless disposed meanwhile. Video frame events are
        /// subscribed by StartPlay or Open, not here.
        /// </summary>
        internal async void CreatePlayer(string url, Action action, bool isAutoPlay)
        {
            if(disposed || _isCreaing)
            {
                return;
            }
            try
            {
                _isAutoPlay = isAutoPlay;
                _isCreaing = true;

                IsPrevAutoPlay = false;

                MediaPlayer player = new MediaPlayer(m_Composition.Device.IsDesignMode);
                player.RenderingAudio += M_MediaElement_RenderingAudio;
                player.MediaOpened += MediaElement_MediaOpened;
                player.MediaStateChanged += MediaElement_MediaStateChanged;
                player.MediaEnded += M_MediaElement_MediaEnded;
                m_MediaElement = player;
                if(m_MediaElement is not null)
                {
                    if(isAutoPlay)
                    {
                        await StartPlay(url, isReady: true);
                    }
                    else
                    {
                        await this.Open(url, isReady: true);
                    }
                    await Task.Delay(100);
                    if(!disposed)
                    {
                        action?.Invoke();
                    }
                }
                _isCreaing = false;
                await Task.Delay(100);
                if(IsPrevAutoPlay)
                {
                    await StartPlay(url, isReady: true);
                }
                lock(this)
                {
                    _isPlayerReady = true;
                }
            }
            catch(Exception e)
            {
                // After a failure the provider counts as ready if a player exists. If disposal
                // happened during creation, any player still referenced is disposed on the context
                // captured by VlcContext.Init.
                if(!disposed)
                {
                    _isCreaing = false;
                    lock(this)
                    {
                        _isPlayerReady = m_MediaElement is not null;
                    }
                }
                if(disposed)
                {
                    await Task.Delay(100);
                    VlcContext.Invoke(() =>
                    {
                        m_MediaElement?.Dispose();
                        m_MediaElement = null;
                    });
                }
            }
        }

        private void MediaElement_MediaStateChanged(object sender, MediaPlayState e)
        {
            Console.WriteLine(e);
            StateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Runs the action when not null and swallows any exception.
        /// </summary>
        private void TryInvoke(Action action)
        {
            try
            {
                if(action is not null)
                {
                    action();
                }
            }
            catch { }
        }

        /// <summary>
        /// A null callback is ignored and keeps the previous one; calls after disposal are ignored.
        /// </summary>
        internal void SetAudioFormatCallBack(Action<string, int, int, int, IntPtr> callBack, IntPtr ptr)
        {
            if(callBack is not null)
            {
                if(disposed)
                {
                    return;
                }
                m_Ptr = ptr;
                m_AudioFormat = callBack;
            }
        }

        internal void SetAudioFrameCallBack(Action<string, IntPtr, int, int, IntPtr> callBack, IntPtr ptr)
        {
            if(callBack is not null)
            {
                if(disposed)
                {
                    return;
                }
                m_Ptr2 = ptr;
                m_AudioFrame = callBack;
            }
        }

        private void MediaElement_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
            if(m_MediaElement is null || e is null)
            {
                return;
            }
            if(disposed)
            {
                return;
            }

            // Each time media opens, the stored volume and mute are applied. The format callback
            // runs only for media with audio, with the sample rate, channels, format and m_Ptr.
            m_MediaElement.Volume = (_globalVolume * 0.01) * (_volume * 0.01);
            m_MediaElement.IsMuted = _isGlobalMute || _isMuted;
            m_IsOpened = true;
            if(m_MediaElement?.HasAudio ?? false)
            {
                m_AudioFormat?.Invoke(this.Id, e.SampleRate, e.Channels, e.Format, m_Ptr);
            }
        }

        private void M_MediaElement_MediaEnded(object sender, EventArgs e)
        {
            if(disposed)
            {
                return;
            }
            // End notifications are withheld while paused, including while Play is rewinding.
            if(!m_IsPause)
            {
                MediaEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts or restarts playback of a file. Calls before the provider is ready are dropped
        /// unless isReady is set. A call made while another StartPlay is awaiting returns at once.
        /// </summary>
        internal async Task StartPlay(string url, bool isReady = false)
        {
            Console.WriteLine("StartPlay 11111111111");
            if(disposed)
            {
                return;
            }
            if(!isReady && !_isPlayerReady)
            {
                return;
            }
            
            if(m_MediaElement is not null)
            {
                Console.WriteLine("StartPlay 22222222222");
                if(!_isCanStartPlay)
                {
                    Console.WriteLine("StartPlay 333333333333333");
                    return;
                }
                _isCanStartPlay = false;
                try
                {
                    // MediaOpened is removed before being added so it is never attached twice. For
                    // the same URL it stays detached until Open or a StartPlay with another URL
                    // attaches it.
                    bool isNewUrl = !string.Equals(url, _url, StringComparison.OrdinalIgnoreCase);
                    if(isNewUrl)
                    {
                        m_MediaElement.MediaOpened -= MediaElement_MediaOpened;
                        m_MediaElement.MediaOpened += MediaElement_MediaOpened;
                    }
                    else
                    {
                        m_MediaElement.MediaOpened -= MediaElement_MediaOpened;
                    }
                    // Detached so events raised while closing, stopping or reopening don't reach
                    // listeners; both are reattached after the switch.
                    m_MediaElement.MediaEnded -= M_MediaElement_MediaEnded;
                    m_MediaElement.RenderingVideo -= Media_RenderingVideo;
                    // Only a path accepted by GraphicsHelper.IsDriveLetterPath that exists as a
                    // file is played. Anything else closes the player and, through finally, is
                    // still recorded as the current URL.
                    if(string.IsNullOrWhiteSpace(url) || !GraphicsHelper.IsDriveLetterPath(url) || !File.Exists(url))
                    {
                        Console.WriteLine("Stop 44444444444444");
                        await m_MediaElement.Close();
                        return;
                    }
                    // Finished media is rewound and played. A different URL closes any open
                    // source, then opens and plays the new one. The same URL is stopped back to
                    // the start and played again.
                    if(m_MediaElement.HasMediaEnded)
                    {
                        Console.WriteLine("Stop 333333333333333333");
                        await m_MediaElement.Stop(MediaPlaySeekType.Start);
                        await m_MediaElement.Play();
                    }
                    else
                    {
                        Console.WriteLine("StartPlay 44444444444444");
                        if(!string.Equals(_url, url, StringComparison.OrdinalIgnoreCase))
                        {
                            if(m_MediaElement.Source != null)
                            {
                                await m_MediaElement.Close();
                            }

                            await m_MediaElement.Open(new Uri(url));
                            await m_MediaElement.Play();
                        }
                        else
                        {
                            Console.WriteLine("Stop 2222222222222222");
                            await m_MediaElement.Stop(MediaPlaySeekType.Start);
                            await m_MediaElement.Play();
                        }
                    }
                    _url = url;
                    if(!this.IsForAudio)
                    {
                        m_MediaElement.RenderingVideo += Media_RenderingVideo;
                    }
                    m_MediaElement.MediaEnded += M_MediaElement_MediaEnded;
                }
                finally
                {
                    // Playback counts as unpaused and the guard is released whether the switch
                    // succeeded or threw.
                    m_IsPause = false;
                    _isCanStartPlay = true;
                    _url = url;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private void M_MediaElement_RenderingAudio(object sender, RenderingAudioEventArgs e)
        {
            if(m_AudioFrame is null)
            {
                return;
            }
            // lock(this) serialises audio forwarding with Pause's flag update and with
            // IsPlayerReady.
            lock(this)
            {
                if(disposed || m_IsPause)
                {
                    return;
                }
                try
                {
                    // Buffers are forwarded only when ready, locally unmuted and not paused, while
                    // the player has audio and is playing. Global mute is not checked here.
                    if(_isPlayerReady )
                    {
                        if(!_isMuted)
                        {
                            if(m_MediaElement is not null && m_MediaElement.HasAudio && m_MediaElement.IsPlaying)
                            {
                                m_AudioFrame?.Invoke(this.Id, e.Buffer, e.BufferLength, e.Samples, m_Ptr2);
                            }
                        }
                    }
                   
                }
                catch
                { 
                
                }
            }
        }

        /// <summary>
        /// Opens a file without playing it. A null url reopens the last recorded URL and a blank
        /// one is ignored. _url is recorded before the file check, so a nonexistent path still
        /// becomes the current URL.
        /// </summary>
        internal async Task Open(string url = null, bool isReady = false)
        {
            if(disposed)
            {
                return;
            }
            if(!isReady && !_isPlayerReady)
            {
                return;
            }

            if(url is null)
            {
                url = _url;
            }
            else if(url.Trim() == "")
            {
                return;
            }
            if(m_MediaElement is not null)
            {
                _url = url;
                m_MediaElement.MediaOpened -= MediaElement_MediaOpened;
                m_MediaElement.MediaOpened += MediaElement_MediaOpened;
                m_MediaElement.MediaEnded -= M_MediaElement_MediaEnded;
                m_MediaElement.RenderingVideo -= Media_RenderingVideo;
                if(!this.IsForAudio)
                {
                    m_MediaElement.RenderingVideo += Media_RenderingVideo;
                }
                if(m_MediaElement.IsPlaying)
                {
                    // Playback is stopped without seeking before other media is opened.
                    await m_MediaElement.Stop(MediaPlaySeekType.None);
                }
                if(GraphicsHelper.IsDriveLetterPath(url) && File.Exists(url))
                {
                    await m_MediaElement.Open(new Uri(url));
                }
                m_MediaElement.MediaEnded += M_MediaElement_MediaEnded;
            }
        }

        internal async Task Pause(MediaPlaySeekType seekEnd)
        {
            lock(this)
            {
                // m_IsPause is set before any check, so even a call that returns early stops
                // frames, audio and end notifications. The flag stays set until Play, StartPlay or
                // Stop clears it.
                m_IsPause = true;
                if(disposed)
                {
                    return;
                }
                if(!_isCanPause)
                {
                    return;
                }
            }
            if(disposed)
            {
                return;
            }
            if(!_isCanPause)
            {
                return;
            }
            _isCanPause = false;
            try
            {
                // MediaEnded is detached while pausing so an end reached meanwhile is not
                // reported; it is reattached afterwards.
                m_MediaElement.MediaEnded -= M_MediaElement_MediaEnded;
                if(m_MediaElement.CanPause)
                {
                    await m_MediaElement.Pause(seekEnd);
                }

                m_MediaElement.MediaEnded += M_MediaElement_MediaEnded;
            }
            catch { }
            finally
            {
                _isCanPause = true;
            }
        }

        internal async Task Play(bool isMediaEnded = false)
        {
            if(disposed)
            {
                return;
            }
            if(disposed)
            {
                return;
            }
            if(!_isCanPlay)
            {
                return;
            }
            _isCanPlay = false;
            // m_IsPause is held true while stopping and starting, so frames, audio and end
            // notifications of that transition are dropped; finally clears it.
            m_IsPause = true;
            try
            {
                if(m_MediaElement is not null)
                {
                    m_MediaElement.MediaEnded -= M_MediaElement_MediaEnded;
                    if(!disposed)
                    {
                        // Rewinds first when the caller says the media ended or the player reports
                        // it.
                        if(isMediaEnded || m_MediaElement.HasMediaEnded)
                        {
                            await m_MediaElement.Stop(MediaPlaySeekType.Start);
                        }
                        await m_MediaElement.Play();
                        m_MediaElement.MediaEnded += M_MediaElement_MediaEnded;
                    }
                }
            }
            catch(Exception e)
            { 
            
            }
            finally
            {
                m_IsPause = false;
                _isCanPlay = true;
            }
        }

        internal async Task Stop(bool seekEnd)
        {
            if(disposed)
            {
                return;
            }
            // Stopping clears the pause flag set by Pause; seekEnd true stops at the end, false at
            // the start.
            m_IsPause = false;
            if(disposed)
            {
                return;
            }
            try
            {
                await m_MediaElement?.Stop(seekEnd ? MediaPlaySeekType.End : MediaPlaySeekType.Start);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Nothing happens once disposed or without a player, and exceptions are swallowed.
        /// </summary>
        internal void SeekStart()
        {
            if(disposed)
            {
                return;
            }
            try
            {
                m_MediaElement?.SeekStart("SeekStart");
            }
            catch
            {
            }
        }

        internal void SeekSend()
        {
            if(disposed)
            {
                return;
            }
            try
            {
                m_MediaElement?.SeekEnd("SeekSend");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs for each video frame from the player. A usable buffer while not paused becomes a
        /// bitmap right away; otherwise listeners receive null.
        /// </summary>
        private void Media_RenderingVideo(object sender, RenderingVideoEventArgs e)
        {
            if(disposed)
            {
                return;
            }
            if(FrameChanged is null)
            {
                return;
            }
            if(e is not null && e.Buffer != IntPtr.Zero && !m_IsPause)
            {
                // The event args are kept in a field for OnFrameChanged, whose state parameter is
                // not read.
                frameBuffer = e;
                OnFrameChanged(null);
            }
            else
            {
                FrameChanged?.Invoke(null);
            }
        }

        private RenderingVideoEventArgs frameBuffer;

        private void OnFrameChanged(object state)
        {
            // Copied to a local so the handler list can't change between the null check and the
            // call.
            GraphicsEngine.VlcVideoFrameProvider3.FrameChangedHandler eventX = this.FrameChanged;
            if(disposed)
            {
                return;
            }
            if(eventX is null)
            {
                return;
            }
            if(frameBuffer is null || frameBuffer.Buffer == IntPtr.Zero)
            {
                return;
            }
            try
            {
                if(m_IsPause)
                {
                    return;
                }
                GraphicsBitmapResource bitmap2 = null;
                // Copies the player's buffer into a new device bitmap using its width, height and
                // row stride. Any exception while creating or delivering it is swallowed and that
                // frame is skipped.
                m_LastestVideoFrame = bitmap2 = this.m_Composition.Device.CreateBitmap(
                    frameBuffer.Buffer,
                    frameBuffer.Width,
                    frameBuffer.Height,
                    frameBuffer.BufferStride);
                if(eventX is not null)
                {
                    // The listener owns the bitmap once it is handed over.
                    m_LastestVideoFrame = null;
                    eventX(bitmap2);
                }

            }
            catch { }
        }

        internal bool IsDisposed
        {
            get
            {
                return disposed;
            }
        }

        ~VlcVideoFrameProvider3()
        {
            // Runs the same cleanup as Dispose, since Dispose(bool) does not read its argument.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        protected bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if(disposed)
            {
                return;
            }
            // disposed is set first, so the guards in pending async calls and player callbacks
            // return from now on, and a second call does nothing.
            disposed = true;
            frameBuffer = null;
            m_AudioFormat = null;
            m_AudioFrame = null;

            try
            {

                // All five player handlers are detached before the player is disposed, so it can't
                // call back into this object.
                if(m_MediaElement is not null)
                {
                    m_MediaElement.MediaOpened -= MediaElement_MediaOpened;
                    m_MediaElement.MediaEnded -= M_MediaElement_MediaEnded;
                    m_MediaElement.RenderingVideo -= Media_RenderingVideo;
                    m_MediaElement.RenderingAudio -= M_MediaElement_RenderingAudio;
                    m_MediaElement.MediaStateChanged -= MediaElement_MediaStateChanged;
                    m_MediaElement?.Dispose();
                    m_MediaElement = null;
                }
                // Every FrameChanged and MediaEnded listener is removed so this provider no longer
                // references them.
                if(FrameChanged is not null)
                {
                    Delegate[] trs = FrameChanged.GetInvocationList();
                    for(int ii1 = 0; ii1 < trs.Length; ii1++)
                    {
                        FrameChanged -= trs[ii1] as FrameChangedHandler;
                    }
                }
                if(MediaEnded is not null)
                {
                    Delegate[] trs = MediaEnded.GetInvocationList();
                    for(int ii1 = 0; ii1 < trs.Length; ii1++)
                    {
                        MediaEnded -= trs[ii1] as EventHandler;
                    }
                }
                // Exceptions during cleanup are swallowed, so later steps are skipped if an
                // earlier one throws.
                _container.PropertyChanged -= _container_PropertyChanged;
                _container = null;
                m_LastestVideoFrame?.Dispose();
                m_LastestVideoFrame = null;
            }
            catch(Exception ecx)
            { 
            
            }
        }

        public void Dispose()
        {
            Dispose(true);
            
        }
    }
}
