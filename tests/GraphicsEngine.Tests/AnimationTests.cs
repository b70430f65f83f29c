/*
 * Checks, through the renderer's own frames, that a TransitionIn storyboard flies a title into
 * place and raises TimelinesCompleted, that a ticker crawls, that clock text keeps changing, and
 * that a countdown steps down and stops at zero. Each test makes its title or document from the
 * class's own TestFactory. Frame-driven results are never assumed after a fixed number of frames.
 * Tests poll with TestUtil.WaitFor or wait on an event with a time limit, so a stalled render loop
 * fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>Timelines, ticker, countdown and clock text, driven by the renderer's frames.</summary>
    public class AnimationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets a fresh
        /// factory, and xUnit calls Dispose to release it afterwards.
        /// </summary>
        readonly TestFactory factory = new TestFactory();

        public void Dispose()
        {
            factory.Dispose();
        }

        [Fact]
        public void TransitionInMovesTheTitleInAndRaisesTimelinesCompleted()
        {
            using (var inst = TestUtil.MakeTitle(factory, ""))
            {
                var c = inst.Composition;
                var t = TestUtil.Find<TextObject>(c, "Title");
                // The completion handler can run off the test thread, so a ManualResetEventSlim
                // carries the signal back.
                var completed = new ManualResetEventSlim();
                c.TimelinesCompleted += (s, e) => completed.Set();
                var xs = new List<float>();
                // Location changes are raised from whichever thread advances the animation, so the
                // list is filled under a lock, and the test reads it under the same lock.
                t.PropertyChanged += (s, e) => { if (e.Property.Name == "Location") lock (xs) xs.Add(t.Location.X); };
                c.BeginStoryboard(GraphicsEventType.TransitionIn);
                // The 60-second limit turns a render loop that never finishes into a failure
                // instead of a hang.
                Assert.True(completed.Wait(60000));
                lock (xs)
                {
                    // flown in frame by frame from beyond the left edge to where it stands
                    Assert.True(xs[0] < 0, string.Join(",", xs));
                    // More than ten samples shows the title moved over many frames, not in a
                    // single jump.
                    Assert.True(xs.Count > 10, string.Join(",", xs));
                }
                // The object's own Location and the value read through GetPropertVector must agree
                // on the resting X of 100.
                Assert.Equal(100f, t.Location.X);
                Assert.Equal(100f, t.GetPropertVector("Location").X);
            }
        }

        [Fact]
        public void TickerCrawlsAndCountdownAndClockTextChangeWithTheClock()
        {
            using (var inst = factory.CreateInstance(new GraphicsDocument(1280, 720)))
            {
                var layer = (LayerObject)inst.Composition[0];
                var ticker = new TickerObject(layer.Composition) { Name = "News", Width = 800, Height = 60, Text = "Breaking news" };
                layer.Composition.Add(ticker, false);
                var clock = new TextObject(layer.Composition) { Name = "Clock", Text = "{0:HH:mm:ss.fff}" };
                layer.Composition.Add(clock, false);
                var count = new TextObject(layer.Composition) { Name = "Count", Text = "" };
                // The duration is given in ticks: three seconds, shown in mm:ss form.
                count.Countdown = new GraphicsCountdown(TimeSpan.FromSeconds(3).Ticks, 0, false, "mm:ss");
                layer.Composition.Add(count, false);

                // The ticker fills its inner composition with children on its own; the crawl is
                // measured on the first of them.
                Assert.True(TestUtil.WaitFor(() => ticker.Composition.Objects.Length > 0));
                float x0 = ticker.Composition.Objects[0].X;
                // A crawl moves the child left, so X must drop more than 20 units below the first
                // sample.
                Assert.True(TestUtil.WaitFor(() => ticker.Composition.Objects[0].X < x0 - 20));

                // The test device records every drawn text. The clock is the last one containing
                // both ':' and '.', the shape HH:mm:ss.fff gives, e.g. "10:15:30.250". The list is
                // locked because the renderer appends to it.
                Func<string> clockText = () =>
                {
                    lock (factory.TestDevice.Texts)
                        return factory.TestDevice.Texts.Select(x => x.Text).LastOrDefault(x => x != null && x.Contains(":") && x.Contains("."));
                };
                Assert.True(TestUtil.WaitFor(() => clockText() != null));
                string first = clockText();
                // A different string later on shows the clock text is re-formatted as frames pass.
                Assert.True(TestUtil.WaitFor(() => clockText() != first));

                count.Countdown.StartCountdown(count);
                // Starting sets the text at once to the full duration, so 3 s in mm:ss reads
                // "00:03".
                Assert.Equal("00:03", count.Text);
                // The first step down to "00:02" must arrive within 3000 ms.
                Assert.True(TestUtil.WaitFor(() => count.Text == "00:02", 3000));
                count.Countdown.StopCountdown(count, true);
            }
        }

        [Fact]
        public void CountdownStopsAtItsEnd()
        {
            // Resumed with one second left: the step that reaches the end stops it for good.
            var one = new GraphicsCountdown(TimeSpan.FromSeconds(1).Ticks, 0, false, "mm:ss");
            one.StartCountdown(null);
            one.Pause(null);
            one.StartCountdown(null);
            // Start, pause and start again must leave the countdown Stopped at "00:00" rather than
            // running on below zero.
            Assert.Equal(GraphicsCountdownState.Stopped, one.State);
            Assert.Equal("00:00", one.DisplayFormatTimeSpan);

            // A duration of 1.5 s: the second tick ends at 0 instead of passing it.
            var half = new GraphicsCountdown(TimeSpan.FromSeconds(1.5).Ticks, 0, false, "mm:ss");
            half.StartCountdown(null);
            // Ticks of 1.5 s, then 0.5 s, must end on exactly zero, not on -0.5 s, and must stop
            // within 5 seconds.
            Assert.True(TestUtil.WaitFor(() => half.State == GraphicsCountdownState.Stopped, 5000));
            Assert.Equal(TimeSpan.Zero, half.DisplayTimeSpan);
        }
    }
}
