/*
 * Drives GTTitle end to end as a host program would. A title is built with the engine's
 * DummyFactory, saved as a .gtzip in a per-test temp folder, and loaded into a GTTitle whose
 * Callback is a Host that records sizes, frame counts, states, completed command ids and property
 * JSON. Rendered pixels are checked through a FrameGrabber attached, by reflection, to the title's
 * private engine instance, and are counted by alpha. Rendering and storyboards finish on their own
 * time, so every wait polls for up to 30 s. The scenarios are plain playback with property
 * updates, a title holding a video made by ffmpeg, and a reload over the signal pipe.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GraphicsEngine;
using Newtonsoft.Json.Linq;
using Xunit;

// The engine keeps process-wide state (one shared factory and device, the messenger): one test at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace NortaRix.GTTitleRender.Tests
{
    /// <summary>The host program's side: records what GTTitle calls back.</summary>
    class Host : IGtTitleRenderCallback
    {
        /// <summary>
        /// Frames and AudioFrames are bumped with Interlocked because callbacks may come from other
        /// threads while a test reads them.
        /// </summary>
        public int Width, Height, Frames;
        public bool HasAudio;
        public int SampleRate, Channels, AudioFrames;
        public string Properties;
        public readonly ConcurrentQueue<GTAnimationState> States = new ConcurrentQueue<GTAnimationState>();
        public readonly ConcurrentQueue<int> Completed = new ConcurrentQueue<int>();

        // a non-zero handle asks for the shared destination, which reports every rendered frame
        public IntPtr OnAnimationCreated(int id, int width, int height, int durationMs, bool hasAudio, bool hasVideo, IntPtr extra)
        {
            Width = width; Height = height; HasAudio = hasAudio;
            // Host returns 1, and the reload test waits for SignalGTTitleClient.SharedHandle to
            // equal that same value.
            return new IntPtr(1);
        }
        /// <summary>
        /// Only a positive rate is kept, so a later call with zero leaves the format already seen
        /// in place.
        /// </summary>
        public void OnAudioFormat(int id, int sampleRate, int channels, int format) { if (sampleRate > 0) { SampleRate = sampleRate; Channels = channels; } }
        public void OnAudioFrame(int id, IntPtr buffer, int samples) => Interlocked.Increment(ref AudioFrames);
        public bool GenThumbnail(string videoPath, string thumbnailPath) => false;
        public void OnFrameRendered() => Interlocked.Increment(ref Frames);
        public void OnAnimationProperty(int id, string json) => Properties = json;
        public void OnAnimationStateChanged(int id, GTAnimationState state) => States.Enqueue(state);
        public void OnAnimationTimeLineCompleted(int id, int cmdId) => Completed.Enqueue(cmdId);
    }

    /// <summary>Keeps the last frame the title rendered, as PNG.</summary>
    class FrameGrabber : GraphicsDestination
    {
        /// <summary>
        /// Replaced whole on each frame; Last decodes a new Bitmap from these bytes, so the caller
        /// owns and disposes it, and Last gives null before the first frame.
        /// </summary>
        byte[] last;
        public FrameGrabber(GraphicsDevice d) : base(d) { }
        public override void FrameRendered(GraphicsRenderTarget rt)
        {
            using (var m = new MemoryStream()) { rt.Surface.ToStream(m); last = m.ToArray(); }
        }
        public Bitmap Last() { var b = last; return b == null ? null : new Bitmap(new MemoryStream(b)); }
    }

    public class GTTitleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and
        /// title.gtzip, and Dispose removes the folder with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "gttitle-" + Guid.NewGuid().ToString("N"));

        // Mono: the runner's exit watcher starts the timer scheduler while the process shuts down,
        // which aborts it; started here, it is already running then.
        static GTTitleTests() => System.Threading.Tasks.Task.Delay(1).Wait();

        public GTTitleTests()
        {
            Directory.CreateDirectory(dir);
            GTTitle.CreateD2DFactory();
        }

        public void Dispose() => Directory.Delete(dir, true);

        static void WaitFor(Func<bool> condition, string what)
        {
            // SpinUntil returns false on timeout, which turns a hang into a failed assertion that
            // names what was awaited.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30)), "timed out waiting for " + what);
        }

        /// <summary>A 320x180 title: one layer with text "Title" (and a video "Clip" when given),
        /// an in and an out storyboard moving the text; saved as .gtzip.</summary>
        string MakeTitle(string video = null)
        {
            // Every call writes the same path, so a second call in one test overwrites the first
            // file.
            var file = Path.Combine(dir, "title.gtzip");
            // The factory and instance are disposed once the zip is saved; from then on the file
            // alone carries the title into GTTitle.
            using (var f = new DummyFactory())
            {
                var inst = f.CreateInstance(new GraphicsDocument(320, 180));
                var layer = (LayerObject)inst.Composition[0];
                var text = new TextObject(layer.Composition) { Name = "Title", Text = "Hello", FontSize = 40 };
                text.Location = new GraphicsVector(10, 10, 0);
                text.Dimensions = new GraphicsVector(300, 60, 0);
                layer.Composition.Add(text, false);
                if (video != null)
                {
                    var clip = new VideoObject(layer.Composition) { Name = "Clip", Source = video };
                    clip.Location = new GraphicsVector(160, 60, 0);
                    clip.Dimensions = new GraphicsVector(160, 120, 0);
                    layer.Composition.Add(clip, false);
                }
                // Each storyboard gets a 0.3 s Fly on "Title", so TransitionIn and TransitionOut
                // both finish quickly and report completion with their event type as the command
                // id.
                foreach (var type in new[] { GraphicsEventType.TransitionIn, GraphicsEventType.TransitionOut })
                {
                    var sb = inst.Composition.GetStoryboard(type);
                    var fly = sb.Create("Fly");
                    fly.Object = "Title";
                    fly.Duration = 0.3f;
                    sb.Animations.Add(fly);
                }
                inst.Composition.ToZip(true).Save(file);
                inst.Dispose();
            }
            return file;
        }

        /// <summary>
        /// If the private field m_instance is renamed, GetField returns null and this throws
        /// NullReferenceException.
        /// </summary>
        static GraphicsInstance Instance(GTTitle title) =>
            (GraphicsInstance)typeof(GTTitle).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(title);

        static FrameGrabber Grab(GTTitle title)
        {
            var inst = Instance(title);
            // The grabber uses the composition's own device and is added next to the host's shared
            // destination, so it gets the same frames.
            var grabber = new FrameGrabber(inst.Composition.Device);
            inst.AddDestination(grabber);
            return grabber;
        }

        /// <summary>Pixels inside the rectangle that are not background.</summary>
        static int Inked(Bitmap b, Rectangle r)
        {
            // Only the alpha channel is tested, so a transparent background counts 0; the tests
            // then require more than 100 inked pixels before they treat text as drawn.
            int n = 0;
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                    if (b.GetPixel(x, y).A > 0) n++;
            return n;
        }

        [Fact]
        public void HostPlaysATitle()
        {
            var host = new Host();
            using (var title = new GTTitle(7) { Callback = host })
            {
                // The size checks that follow rely on OnAnimationCreated having run before this
                // call returns.
                Assert.True(title.CreateAnimationFromFile(MakeTitle()));
                Assert.Equal(320, host.Width);
                Assert.Equal(180, host.Height);
                var grabber = Grab(title);

                title.Start();
                // Start has already reported Running by the time it returns, so the last queued
                // state is checked without waiting.
                Assert.Equal(GTAnimationState.Running, host.States.Last());
                WaitFor(() => host.Completed.Contains((int)GraphicsEventType.TransitionIn), "the in storyboard");
                WaitFor(() => host.Frames > 0, "rendered frames");

                var commands = JArray.Parse(title.QueryCommandList());
                Assert.Equal(new[] { 10, 50 }, commands.Select(c => (int)c["commandId"]));
                Assert.Equal("退出动画", (string)commands[1]["friendlyName"]);

                title.EnumProperty();
                var text = JArray.Parse(host.Properties).Single(p => (string)p["element"] == "Title");
                Assert.Equal("Hello", (string)text["properties"]["Text"]);
                Assert.Equal((int)GTAnimationPropertyType.TextBlock, (int)text["type"]);

                // "Hello" at the left; the place where ", World" goes stays empty until a forced update
                var hello = new Rectangle(10, 10, 100, 50);
                // Spans x 125 to 315 and y 10 to 60: to the right of the "Hello" box (x 10 to 110)
                // and inside the text's 300-wide area that starts at x 10.
                var world = new Rectangle(125, 10, 190, 50);
                WaitFor(() => { using (var b = grabber.Last()) return b != null && Inked(b, hello) > 100; }, "the text rendered");
                title.SetProperty("Title", "Text", "Hello, World", false);
                // Frames is read before waiting, so more than five new frames with the box still
                // empty shows that rendering went on without drawing the new text.
                int frames = host.Frames;
                WaitFor(() => host.Frames > frames + 5, "more frames");
                using (var b = grabber.Last()) Assert.Equal(0, Inked(b, world));
                title.SetProperty("Title", "Text", "Hello, World", true);
                WaitFor(() => { using (var b = grabber.Last()) return Inked(b, world) > 100; }, "the new text rendered");

                // The out storyboard is started by its event type's id, and its completion comes
                // back under the same id.
                title.SendCommand((int)GraphicsEventType.TransitionOut);
                WaitFor(() => host.Completed.Contains((int)GraphicsEventType.TransitionOut), "the out storyboard");
            }
        }

        [Fact]
        public void ATitleWithAVideoPlaysItsFrames()
        {
            VlcContext.Init();
            var clip = Path.Combine(dir, "clip.mp4");
            // A 3 s, 160x120, 25 fps test pattern with a 440 Hz tone at 44100 Hz; "-ac 2" makes it
            // stereo, and ffmpeg must be on PATH for the exit-code check to pass.
            var psi = new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i testsrc=size=160x120:rate=25 " +
                "-f lavfi -i sine=frequency=440:sample_rate=44100 -ac 2 -t 3 -c:v mpeg4 -c:a aac \"" + clip + "\"") { UseShellExecute = false };
            using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }

            Assert.Equal(TimeSpan.FromSeconds(3), VlcContext.GetMediaLength(clip, out bool lengthError));
            Assert.False(lengthError);
            var size = VlcContext.GetMediaSize(clip, out bool sizeError);
            Assert.Equal(new[] { 160, 120 }, new[] { size.Width, size.Height });

            var host = new Host();
            using (var title = new GTTitle(8) { Callback = host })
            {
                Assert.True(title.CreateAnimationFromFile(MakeTitle(clip)));
                var grabber = Grab(title);
                title.Start();
                WaitFor(() => host.AudioFrames > 5, "the video's sound");
                // Both values come straight from the ffmpeg arguments: sample_rate=44100 and -ac
                // 2.
                Assert.Equal(44100, host.SampleRate);
                Assert.Equal(2, host.Channels);
                // the video's box (right half) shows the test picture
                WaitFor(() => { using (var b = grabber.Last()) return b != null && Inked(b, new Rectangle(170, 70, 140, 100)) > 5000; }, "video pixels in the title");

                title.EnumProperty();
                var video = JArray.Parse(host.Properties).Single(p => (string)p["element"] == "Clip");
                // The Source property reported for a video is a thumbnail file path rather than
                // the clip.
                var thumbnail = (string)video["properties"]["Source"];   // its first frame, made by ffmpeg
                Assert.True(File.Exists(thumbnail));
                // The thumbnail's whole folder is removed so no generated files are left after the
                // test.
                Directory.Delete(Path.GetDirectoryName(thumbnail), true);
            }
        }

        [Fact]
        public void SignalServerMadeAgainAfterAnEmptyNameReloadsTheTitle()
        {
            var host = new Host();
            // A unique name keeps this pipe apart from any other run's pipe.
            string pipe = "gttitle-tests-" + Guid.NewGuid().ToString("N");
            using (var title = new GTTitle(9) { Callback = host })
            using (var f = new DummyFactory())
            {
                var file = MakeTitle();
                Assert.True(title.CreateAnimationFromFile(file));
                var first = Instance(title);
                // Creating the server, then with an empty name, then with the same name again is
                // the sequence this test requires to still end in a working server.
                title.CreateSignalServer(pipe);
                title.CreateSignalServer("");
                title.CreateSignalServer(pipe);
                // the editor's side: its own copy of the title, sent back as the reload
                SignalGTTitleClient.Instance = f.OpenInstance(file, new OpenResult());
                try
                {
                    SignalGTTitleClient.Initialization(pipe);
                    WaitFor(() => SignalGTTitleClient.SharedHandle == new IntPtr(1), "the shared handle");
                    // Cleared so that the wait below only passes once the reload has called
                    // OnAnimationCreated again.
                    host.Width = 0;
                    Assert.True(SignalGTTitleClient.SendReloadGTZip());
                    WaitFor(() => host.Width == 320, "the reloaded title");
                    // The reload replaces the engine instance and disposes the one loaded first.
                    Assert.True(first.IsDisposed);
                }
                finally
                {
                    // The client is static, so it is released and its instance disposed here, even
                    // on failure, so later tests do not inherit them.
                    SignalGTTitleClient.Release();
                    SignalGTTitleClient.Instance.Dispose();
                }
            }
        }
    }
}
