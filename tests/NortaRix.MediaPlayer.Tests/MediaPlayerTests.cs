/*
 * Plays short clips generated with ffmpeg through MediaPlayer and checks the events, states and
 * frames it reports. MakeVideo writes each clip into the per-test directory, and WaitFor polls the
 * counters that the render callbacks update from other threads. The tests cover open, play, seek,
 * pause, stop and close; playing again after the end; and the error a missing file reports through
 * the shared MediaEventDispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace NortaRix.MediaPlayer.Tests
{
    /// <summary>013's player over the decoder stand-in (stubs/MEDIADECODE, Debian's ffmpeg), on files made with ffmpeg.</summary>
    public class MediaPlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory, which
        /// is deleted in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mediaplayer-" + Guid.NewGuid().ToString("N"));

        // Mono: the runner's exit watcher starts the timer scheduler while the process shuts down,
        // which aborts it; started here, it is already running then.
        static MediaPlayerTests() => Task.Delay(1).Wait();

        public MediaPlayerTests()
        {
            Directory.CreateDirectory(dir);
            // Init is called in every test's constructor, before any player is created.
            MediaPlayer.Init();
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A 160x120 test picture at 25 fps with a 440 Hz tone at 44.1 kHz stereo.</summary>
        internal static string MakeVideo(string dir, double seconds)
        {
            var file = Path.Combine(dir, "clip.mp4");
            // The duration is formatted with the invariant culture so that 0.5 is written "0.5",
            // never "0,5".
            var psi = new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i testsrc=size=160x120:rate=25 " +
                "-f lavfi -i sine=frequency=440:sample_rate=44100 -ac 2 -t " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                " -c:v mpeg4 -c:a aac \"" + file + "\"") { UseShellExecute = false };
            // A nonzero ffmpeg exit code fails the test before the clip is used.
            using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
            return file;
        }

        static void WaitFor(Func<bool> condition, string what)
        {
            // SpinUntil keeps polling the condition for up to 30 s; when it gives up, the message
            // names what was awaited.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30)), "timed out waiting for " + what);
        }

        [Fact]
        public async Task OpenPlaySeekPauseStopClose()
        {
            var file = MakeVideo(dir, 2);
            var states = new ConcurrentQueue<MediaPlayState>();
            MediaOpenedEventArgs opened = null;
            // The render callbacks update these from the player's threads; the frame counts use
            // Interlocked.
            int videoFrames = 0, audioFrames = 0, width = 0, height = 0, sampleRate = 0;
            using (var player = new MediaPlayer(false))
            {
                player.MediaOpened += (s, e) => opened = e;
                player.MediaStateChanged += (s, e) => states.Enqueue(e);
                // Each row must hold at least 4 bytes per pixel.
                player.RenderingVideo += (s, e) => { width = e.Width; height = e.Height; Assert.True(e.BufferStride >= e.Width * 4); Interlocked.Increment(ref videoFrames); };
                player.RenderingAudio += (s, e) => { sampleRate = e.Samples; Interlocked.Increment(ref audioFrames); };

                await player.Open(new Uri(file));
                // MediaOpened must already have fired by the time Open's task completes.
                Assert.NotNull(opened);
                Assert.Equal(44100, opened.SampleRate);
                Assert.Equal(2, opened.Channels);
                Assert.True(player.HasVideo && player.HasAudio);

                await player.Play();
                Assert.True(player.IsPlaying);
                WaitFor(() => videoFrames > 10 && audioFrames > 10, "frames");
                Assert.Equal(160, width);
                Assert.Equal(120, height);
                Assert.Equal(44100, sampleRate);

                Assert.True(await player.SeekStart());
                Assert.True(await player.Pause(MediaPlaySeekType.None));
                Assert.False(player.IsPlaying);
                int pausedAt = videoFrames;
                Thread.Sleep(300);
                // Pausing must stop frames within that bound: at most two more over 300 ms.
                Assert.InRange(videoFrames, pausedAt, pausedAt + 2);   // one in flight, one shown where a late seek lands

                await player.Play();
                WaitFor(() => videoFrames > pausedAt + 5, "frames after the pause");
                // Stop seeks back to the start; the state list at the end shows that it reports
                // Pause.
                await player.Stop(MediaPlaySeekType.Start);
                Assert.False(player.IsPlaying);
                await player.Close();
                Assert.Equal(-1, player.SourceId);
            }
            // SeekStart and Close add no state: only the two Play calls, the Pause and the Stop
            // are reported.
            Assert.Equal(new[] { MediaPlayState.Play, MediaPlayState.Pause, MediaPlayState.Play, MediaPlayState.Pause }, states.ToArray());
        }

        [Fact]
        public async Task PlayAfterTheEndStartsOverBeforeItReturns()
        {
            // A half-second clip, so MediaEnded arrives quickly.
            var file = MakeVideo(dir, 0.5);
            using (var ended = new ManualResetEventSlim())
            using (var player = new MediaPlayer(false))
            {
                player.MediaEnded += (s, e) => ended.Set();
                await player.Open(new Uri(file));
                await player.Play();
                Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
                Assert.True(player.HasMediaEnded);

                await player.Play();
                Assert.True(player.IsPlaying);
                // Play must have cleared the ended flag and restarted playback by the time it
                // returns.
                Assert.False(player.HasMediaEnded);
            }
        }

        /// <summary>
        /// Keeps the last error for each source id; the other callbacks are ignored.
        /// </summary>
        class ErrorObserver : MediaSourceEventHandler
        {
            public readonly ConcurrentDictionary<int, string> Errors = new ConcurrentDictionary<int, string>();
            public void OnNewStream(int id, StreamInfoType streamInfoType, MediaStreamInfoCS mediaStreamInfo) { }
            public void OnProgress(int id, long durationUs, long currentPos) { }
            public void OnStreamStateChanged(int id, MediaSourceState state, object extraData) { }
            public void OnStreamError(int id, string error) => Errors[id] = error;
        }

        [Fact]
        public async Task AMissingFileReportsItsError()
        {
            var missing = Path.Combine(dir, "missing.mp4");
            var observer = new ErrorObserver();
            // The dispatcher is a single shared instance, so the observer is removed in finally to
            // keep it out of later tests.
            MediaEventDispatcher.Instance.AddObserver(observer);
            try
            {
                using (var player = new MediaPlayer(false))
                {
                    bool opened = false;
                    player.MediaOpened += (s, e) => opened = true;
                    // Open of a missing file completes without throwing; the error arrives later,
                    // keyed by the player's SourceId.
                    await player.Open(new Uri(missing));
                    WaitFor(() => observer.Errors.ContainsKey(player.SourceId), "the stream error");
                    Assert.Contains(missing, observer.Errors[player.SourceId]);
                    Assert.False(opened);
                    Assert.False(player.HasVideo);
                }
            }
            finally
            {
                MediaEventDispatcher.Instance.RemoveObserver(observer);
            }
        }
    }
}
