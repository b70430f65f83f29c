/*
 * Checks that an exception thrown by one instance's destination stops neither that instance's
 * frames nor another's. It also checks that AllowRender set to false stops frames reaching a
 * destination. A factory whose device cannot be created makes OpenInstance return null with a
 * failed result instead of throwing. CountingDestination counts rendered frames and can be made to
 * throw after counting.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>The render loop and the factory around it.</summary>
    public class RendererTests
    {
        /// <summary>
        /// FrameRendered runs on the render thread, so the count is raised with Interlocked and
        /// read by the test on its own thread.
        /// </summary>
        class CountingDestination : GraphicsDestination
        {
            public int Frames;
            public bool Throw;
            public CountingDestination(GraphicsDevice d) : base(d) { }
            public override void FrameRendered(GraphicsRenderTarget rt)
            {
                Interlocked.Increment(ref Frames);
                if (Throw) throw new InvalidOperationException("destination failed");
            }
        }

        /// <summary>
        /// Reports that no device could be created, by returning null.
        /// </summary>
        class NoDeviceFactory : DummyFactory
        {
            public override GraphicsDevice CreateDevice() { return null; }
        }

        [Fact]
        public void AFailingInstanceDoesNotStopTheOthers()
        {
            using (var f = new TestFactory())
            using (var bad = f.CreateInstance(new GraphicsDocument(320, 240)))
            using (var good = f.CreateInstance(new GraphicsDocument(320, 240)))
            {
                var b = new CountingDestination(f.Device) { Throw = true };
                var g = new CountingDestination(f.Device);
                bad.AddDestination(b);
                good.AddDestination(g);
                // The throwing destination keeps receiving frames, so its exception does not end
                // its own instance's rendering.
                Assert.True(TestUtil.WaitFor(() => b.Frames > 3));
                int n = g.Frames;
                Assert.True(TestUtil.WaitFor(() => g.Frames > n + 10));
                // After the switch, 100 ms lets any frame already in progress finish, and the
                // count must then stay the same over 200 ms.
                good.AllowRender = false;
                Thread.Sleep(100);
                n = g.Frames;
                Thread.Sleep(200);
                Assert.Equal(n, g.Frames);
            }
        }

        [Fact]
        public void AFactoryWithoutDeviceFailsToOpenInsteadOfThrowing()
        {
            string xml = Path.Combine(Path.GetTempPath(), "ge-nodev-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(xml, "<Composition Width=\"320\" Height=\"240\" />");
            try
            {
                using (var f = new NoDeviceFactory())
                {
                    Assert.Null(f.Device);
                    var result = new OpenResult();
                    Assert.Null(f.OpenInstance(xml, result));
                    Assert.False(result.IsOK);
                }
            }
            finally
            {
                File.Delete(xml);
            }
        }
    }
}
