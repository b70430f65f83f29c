/*
 * Drives one native decoder source per instance and turns its events into .NET events. Init
 * registers the one event callback, and SDKEventHandler forwards decoded events through the
 * dispatcher to every player, each of which ignores events whose id is not its SourceId. Open,
 * Play and Pause make native calls on long-running tasks and then block, with timeouts, on
 * AutoResetEvents set by OnNewStream and OnStreamStateChanged. A seek sets isSeekWait and spins
 * until OnProgress reports a changed position.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRix.MediaPlayer
{
    public sealed class MediaPlayer : IDisposable, MediaSourceEventHandler
    {
        /// <summary>
        /// Held in fields so the delegates stay reachable while the native library keeps the
        /// function pointers registered in Open.
        /// </summary>
        private VideoFrameCallback videoFrameCallback;
        private AudioFrameCallback audioFrameCallback;
        /// <summary>
        /// Null until OnNewStream runs. AudioFrameHandler drops frames while it is null, and Play
        /// and SeekEnd read its duration.
        /// </summary>
        private MediaStreamInfoCS MediaStreamInfo;
        private bool isPlaying;
        private bool hasAudio;
        private bool hasVideo;
        private bool isMuted;
        public bool WaveOut { get; private set; }
        public bool IsDisposed { get; private set; }

        public bool CanPause => true;
        public bool IsPlaying => this.isPlaying;
        public bool HasAudio => this.hasAudio;
        public bool HasVideo => this.hasVideo;
        public bool HasMediaEnded => this.hasMediaEnded;

        /// <summary>
        /// -1 means no native source is attached. Open assigns a fresh id and Close restores -1,
        /// and the operations return early while it is -1.
        /// </summary>
        public int SourceId { get; private set; } = -1;

        /// <summary>
        /// Set by OnStreamStateChanged for Playing, Paused or EOF. Play and Pause wait on it after
        /// their native call.
        /// </summary>
        private AutoResetEvent stateWaitEvent = new AutoResetEvent(false);
        private AutoResetEvent newStreamWaitEvent = new AutoResetEvent(false);

        public event System.EventHandler<RenderingAudioEventArgs> RenderingAudio;

        public event System.EventHandler<RenderingVideoEventArgs> RenderingVideo;

        public event System.EventHandler<MediaOpenedEventArgs> MediaOpened;

        public event System.EventHandler<MediaPlayState> MediaStateChanged;

        public event System.EventHandler MediaEnded;

        public event System.EventHandler OnDestory;

        public bool IsMuted
        {
            get => isMuted;
            set
            {
                isMuted = value;
                // Muting sends 0 but keeps volume, so unmuting resends the old level, for example
                // 75 for a Volume of 0.75.
                VideoSDKAPI.SetVolume(this.SourceId, isMuted ? 0 : (int)(volume * 100));
            }
        }

        private double volume = 1;
        public double Volume
        {
            get => volume;
            set
            {
                volume = value;
                // The value is scaled by 100 and truncated: 0.5 sends 50 and 0.999 sends 99.
                VideoSDKAPI.SetVolume(this.SourceId, isMuted ? 0 : (int)(volume * 100));
            }
        }
        public Uri Source => source;
        private Uri source;


        /// <summary>
        /// Static so that the single callback registered in Init serves every player. It runs on
        /// whatever thread the native library calls from, and it only decodes arguments before
        /// handing them to the dispatcher.
        /// </summary>
        private static void SDKEventHandler(EventType eventType, int sourceId, int uid, System.IntPtr wParam, System.IntPtr lParam)
        {
            switch (eventType)
            {
                case EventType.Source_NewStream:
                    MediaEventDispatcher.Instance.OnNewStream(sourceId, StreamInfoType.MediaFile, wParam);
                    break;
                case EventType.Source_StateChanged:
                    // wParam points to a 32-bit state code, and lParam is passed on as boxed extra
                    // data.
                    MediaEventDispatcher.Instance.OnStreamStateChanged(sourceId, (MediaSourceState)System.Runtime.InteropServices.Marshal.ReadInt32(wParam), lParam);
                    break;
                case EventType.Source_StreamError:
                    {
                        string error = System.Runtime.InteropServices.Marshal.PtrToStringAuto(lParam);
                        MediaEventDispatcher.Instance.OnStreamError(sourceId, error);
                    }
                    break;
                case EventType.Source_Progress:
                    {
                        // Here the two pointer-sized arguments carry the values themselves rather
                        // than addresses.
                        long durationUs = wParam.ToInt64();
                        long currentPos = lParam.ToInt64();
                        MediaEventDispatcher.Instance.OnProgress(sourceId, durationUs, currentPos);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// A static field keeps this delegate alive for the life of the process, because native
        /// code holds it after SetEventCallback.
        /// </summary>
        private static EventCallback eventCallback = SDKEventHandler;

        /// <summary>
        /// Must run before any player calls Open, since it registers the only event callback.
        /// Without it, the waits in Open and Play end only by timeout.
        /// </summary>
        public static void Init()
        {
            VideoSDKAPI.Init();
            VideoSDKAPI.SetEventCallback(eventCallback, System.IntPtr.Zero);
        }

        public static void Destory()
        {
            VideoSDKAPI.Cleanup();
        }

        /// <summary>
        /// Registers with the shared dispatcher until Dispose removes it. It also replaces the
        /// dispatcher's LogAction, so the newest player's Log receives dispatcher messages.
        /// </summary>
        public MediaPlayer(bool waveOut)
        {
            this.WaveOut = waveOut;
            this.videoFrameCallback = VideoFrameHandler;
            this.audioFrameCallback = AudioFrameHandler;
            MediaEventDispatcher.Instance.AddObserver(this);
            MediaEventDispatcher.Instance.LogAction = Log;
        }

        /// <summary>
        /// The work runs on a dedicated thread. Calling Open after Dispose, or while a source is
        /// already attached, does nothing.
        /// </summary>
        public Task Open(Uri uri, int type = 1)
        {
            return Task.Factory.StartNew(() =>
            {
                if (IsDisposed)
                    return;
                if (SourceId != -1)
                    return;
                SourceId = IDCreator.GetID();
                this.source = uri;
                // The uri's LocalPath, with backslashes turned into slashes, is embedded in a JSON
                // setting: C:\media\a.mp4 gives {"source":"C:/media/a.mp4"}.
                VideoSDKAPI.AddDataSource(SourceId, type, "{\"source\":\"" + uri.LocalPath.Replace("\\", "/") + "\"}");
                VideoSDKAPI.EnableAuidoRender(SourceId, WaveOut);
                VideoSDKAPI.SetFrameCallback(SourceId, this.videoFrameCallback, IntPtr.Zero, this.audioFrameCallback, IntPtr.Zero);
                VideoSDKAPI.StartDataSource(SourceId, 1);
                // Cleared so that an end-of-stream flag left by a previous source does not make
                // Play seek to the start.
                hasMediaEnded = false;
                // The wait's result is ignored, so the task also completes after 3 seconds if no
                // stream info arrives.
                newStreamWaitEvent.WaitOne(3000);
            }, TaskCreationOptions.LongRunning);
        }

        public async Task Play()
        {
            if (IsPlaying)
                return;

            // StartNew with an async lambda yields Task<Task>, and the double await waits for the
            // inner work to finish rather than just start.
            await await Task.Factory.StartNew(
                async () =>
                {
                    SpinWait.SpinUntil(() => { return !isSeekWait; }, 1000);
                    // After end of stream, or when the last reported position equals the duration,
                    // playback restarts from 0. For example, a duration of 5,000,000 with pos
                    // 5,000,000 seeks to the start first.
                    if (hasMediaEnded || pos == this.MediaStreamInfo.durationUs)
                    {
                        await SeekStart();
                    }
                    if (IsDisposed)
                        return;
                    if (SourceId == -1)
                        return;

                    if (IsPlaying)
                        return;

                    // A state event nobody waited for (the end of the stream) must not release the wait.
                    stateWaitEvent.Reset();
                    VideoSDKAPI.Resume(SourceId);
                    // On timeout it continues anyway, so completion of Play does not prove that
                    // playback started.
                    stateWaitEvent.WaitOne(15_000);
                }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// When not playing, only the requested seek runs and false is returned. Otherwise the
        /// source is paused, the state event is awaited for up to 15 seconds, the seek runs, and
        /// true is returned.
        /// </summary>
        public async Task<bool> Pause(MediaPlaySeekType seekEnd)
        {
            if (!IsPlaying)
            {
                if (seekEnd == MediaPlaySeekType.End)
                    await SeekEnd();
                else if (seekEnd == MediaPlaySeekType.Start)
                    await SeekStart();
                return false;
            }

            return await await Task.Factory.StartNew(
                async () =>
                {
                    if (IsDisposed)
                        return false;
                    if (SourceId == -1)
                        return false;

                    if (!IsPlaying)
                        return false;

                    VideoSDKAPI.Pause(SourceId);
                    stateWaitEvent.WaitOne(15_000);

                    if (seekEnd == MediaPlaySeekType.End)
                        await SeekEnd();
                    else if (seekEnd == MediaPlaySeekType.Start)
                        await SeekStart();
                    return true;
                }, TaskCreationOptions.LongRunning);
        }

        public async Task Stop(MediaPlaySeekType seekType)
        {
            if (IsDisposed)
                return;
            if (SourceId == -1)
                return;

            var ret = await Pause(seekType);

            // A false result from Pause covers both a source that was not playing and an early
            // exit inside Pause's task. In either case the requested seek runs here.
            if (!ret)
            {
                if (seekType == MediaPlaySeekType.End)
                    await SeekEnd();
                else if (seekType == MediaPlaySeekType.Start)
                    await SeekStart();
            }
        }

        public async Task<bool> SeekStart([System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (await Seek(0, callerName))
                return true;
            return false;
        }

        public async Task<bool> SeekEnd([System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            // Targets 97% of the duration reported by OnNewStream, truncated: 10,000,000 gives
            // 9,700,000.
            if (await Seek((long)(0.97 * this.MediaStreamInfo.durationUs), callerName))
                return true;
            return false;
        }

        /// <summary>
        /// Issues the native seek, then spins on a pool thread for up to 1 second until OnProgress
        /// clears isSeekWait. The wait's result is only logged, and any call that reaches the
        /// native seek returns true.
        /// </summary>
        private async Task<bool> Seek(long seekTo, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
        {
            if (IsDisposed)
                return false;

            if (SourceId == -1)
                return false;

            // Skipped when seeking to 0 and the last reported position is already 0.
            if (seekTo == 0 && pos == seekTo)
                return true;
            var from = "caller:" + (callerName ?? "unknow");
            {
                Log("Seek before " + from);
                VideoSDKAPI.Seek(SourceId, seekTo);
                this.wantedPos = seekTo;
                isSeekWait = true;

                var bn = await Task.Factory.StartNew(() =>
                {
                    var ret = SpinWait.SpinUntil(() => { return !isSeekWait; }, seekTo == 0 ? 1000 : 1000);
                    if (!ret)
                        Log("Seek wait faild " + from);
                    return ret;
                });
                // Cleared whether or not a progress event confirmed the seek, so Play's spin on
                // this flag does not stall.
                isSeekWait = false;
                Log($"Seek after {from} result={bn}");
                return true;
            }
        }

        /// <summary>
        /// Removes the native source on a dedicated thread. It resets pos to -1 so that the first
        /// Seek(0) after reopening is not skipped.
        /// </summary>
        public Task Close()
        {
            return Task.Factory.StartNew(() =>
            {
                if (SourceId == -1)
                    return;

                VideoSDKAPI.RemoveDataSource(SourceId);
                SourceId = -1;
                pos = -1;
            }, TaskCreationOptions.LongRunning);
        }

        private void VideoFrameHandler(IntPtr data, int length, int width, int height, int format, IntPtr arg)
        {
            // length is forwarded as the stride, and the size is derived as height × length × 3 /
            // 2: a height of 1080 and a length of 1920 give 3,110,400.
            var bufferLength = height * length * 3 / 2;
            RenderingVideo?.Invoke(this, new RenderingVideoEventArgs(data, bufferLength, width, height, length));
        }

        private long pos;
        private bool hasMediaEnded;
        private long wantedPos;
        /// <summary>
        /// Volatile because OnProgress clears it while spin loops on other threads poll it.
        /// </summary>
        private volatile bool isSeekWait = false;

        /// <summary>
        /// Shares the instance lock with OnNewStream, so no audio is raised before MediaOpened has
        /// fired and MediaStreamInfo is stored; earlier frames are dropped. The sample rate is
        /// passed as Samples.
        /// </summary>
        private void AudioFrameHandler(IntPtr data, int length, int sampleRate, int format, int channels, IntPtr arg)
        {
            lock (this)
            {
                if (MediaStreamInfo == null)
                    return;
                RenderingAudio?.Invoke(this, new RenderingAudioEventArgs(data, length, sampleRate));
            }

        }

        /// <summary>
        /// Removes the observer first, starts Close without awaiting it, disposes and nulls the
        /// wait handles, and then raises OnDestory.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            MediaEventDispatcher.Instance.RemoveObserver(this);

            Close();
            IsDisposed = true;

            stateWaitEvent?.Dispose();
            stateWaitEvent = null;
            newStreamWaitEvent?.Dispose();
            newStreamWaitEvent = null;
            OnDestory?.Invoke(this, EventArgs.Empty);
        }

        public void OnProgress(int id, long durationUs, long currentPos)
        {
            if (id != SourceId)
                return;
            // Any change in the reported position counts as seek confirmation, while an unchanged
            // position leaves isSeekWait set.
            if (this.pos != currentPos)
            {
                this.pos = currentPos;
                if (isSeekWait)
                {
                    isSeekWait = false;
                }
            }
        }

        /// <summary>
        /// Only Playing, Paused and EOF are handled. Flags are updated before stateWaitEvent is
        /// set, so the released Play or Pause sees the new IsPlaying. EOF raises MediaEnded before
        /// raising MediaStateChanged with Stop.
        /// </summary>
        public void OnStreamStateChanged(int id, MediaSourceState state, object extraData)
        {
            if (id != SourceId)
                return;
            switch (state)
            {
                case MediaSourceState.MediaStreamPlaying:
                    {
                        isPlaying = true;
                        hasMediaEnded = false;
                        stateWaitEvent.Set();
                        MediaStateChanged?.Invoke(this, MediaPlayState.Play);
                    }
                    break;
                case MediaSourceState.MediaStreamPaused:
                    {
                        isPlaying = false;
                        stateWaitEvent.Set();
                        MediaStateChanged?.Invoke(this, MediaPlayState.Pause);
                    }
                    break;
                case MediaSourceState.MediaStreamEOF:
                    {
                        hasMediaEnded = true;
                        isPlaying = false;
                        stateWaitEvent.Set();
                        MediaEnded?.Invoke(this, EventArgs.Empty);
                        MediaStateChanged?.Invoke(this, MediaPlayState.Stop);
                    }
                    break;
                default:
                    break;
            }
        }

        public void OnStreamError(int id, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string error)
        {
            if (id != SourceId)
                return;
            // Errors are only logged: no flag changes, and no waiting call is released.
            Log($"OnStreamError pid:{id},state:{error}");
        }

        /// <summary>
        /// Under the instance lock it records which streams exist and raises MediaOpened, with the
        /// audio format or with zeros when there is no audio. It then stores the info and releases
        /// Open.
        /// </summary>
        public void OnNewStream(int id, StreamInfoType streamInfoType, MediaStreamInfoCS mediaStreamInfo)
        {
            lock (this)
            {
                if (id != SourceId)
                    return;
                this.hasAudio = mediaStreamInfo.hasAudio;
                this.hasVideo = mediaStreamInfo.videoStreamInfo != null;
                if (hasAudio)
                    MediaOpened?.Invoke(this, new MediaOpenedEventArgs(mediaStreamInfo.audioStreamInfo.Value.sampleRate,
                        mediaStreamInfo.audioStreamInfo.Value.channels, mediaStreamInfo.audioStreamInfo.Value.format));
                else
                    MediaOpened?.Invoke(this, new MediaOpenedEventArgs());

                this.MediaStreamInfo = mediaStreamInfo;

                newStreamWaitEvent.Set();
            }
        }
        private void Log(string msg)
        {
        }
    }
}
