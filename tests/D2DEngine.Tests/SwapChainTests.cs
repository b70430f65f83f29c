using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using D2DEngine;
using GraphicsEngine;
using Xunit;

namespace D2DEngine.Tests
{
    /// <summary>Frames shown in a Windows Forms window (under Xvfb) through the GDI swap chain.</summary>
    public class SwapChainTests
    {
        /// <summary>Left edge of the red square on the window's row y, -1 when it is not there.</summary>
        static int RedLeft(Form form, int y)
        {
            // Only one row is captured, a bitmap one pixel high and as wide as the client area, so
            // the scan stays cheap enough to repeat on every poll.
            using (var bmp = new Bitmap(form.ClientSize.Width, 1))
            {
                using (var g = Graphics.FromImage(bmp))
                    g.CopyFromScreen(form.PointToScreen(new Point(0, y)), Point.Empty, bmp.Size);
                for (int x = 0; x < bmp.Width; x++)
                {
                    var c = bmp.GetPixel(x, 0);
                    // The square is filled with pure red, and loose thresholds also accept
                    // near-red pixels from the screen capture.
                    if (c.R > 200 && c.G < 60 && c.B < 60) return x;
                }
                return -1;
            }
        }

        [Fact]
        public void AStoryboardPlaysInAWindow()
        {
            // The window is borderless, so client coordinate 0 is the window's own edge and the
            // captured row holds only the title.
            using (var form = new Form { ClientSize = new Size(320, 180), StartPosition = FormStartPosition.Manual, Location = new Point(40, 40), FormBorderStyle = FormBorderStyle.None })
            using (var f = new GDIFactory(new GraphicsRational(30, 1)))
            {
                // The window must be shown and its messages pumped before its handle can carry the
                // swap chain.
                form.Show();
                Application.DoEvents();
                var inst = f.CreateInstance(new GraphicsDocument(320, 180));
                var c = ((LayerObject)inst.Composition[0]).Composition;
                var r = new RectangleObject(c) { Name = "R" };
                r.Location = new GraphicsVector(200, 60, 0);
                r.Dimensions = new GraphicsVector(60, 60, 0);
                r.Fill.Type = GraphicsBrushType.Color;
                r.Fill.Color = ColorF.FromARGB(1, 1, 0, 0);
                c.Add(r, false);
                var sb = inst.Composition.GetStoryboard(GraphicsEventType.TransitionIn);
                var fly = sb.Create("Fly");
                fly.Object = "R";
                fly.Duration = 2f;
                sb.Animations.Add(fly);

                var dest = new GraphicsSwapChainDestination(f.Device, new HwndWindow(form.Handle), 0);
                using (dest)
                using (inst)
                {
                    inst.AddDestination(dest);
                    // Row 90 crosses the square, which covers rows 60 to 119. A left edge of 200
                    // is where the square rests before the storyboard starts.
                    Assert.True(Util.WaitFor(() => { Application.DoEvents(); return RedLeft(form, 90) == 200; }), "the title never showed");
                    inst.Composition.BeginStoryboard(GraphicsEventType.TransitionIn);
                    // the square flies in from the left: the window shows it at several places on the way
                    var seen = new HashSet<int>();
                    Assert.True(Util.WaitFor(() =>
                    {
                        Application.DoEvents();
                        int x = RedLeft(form, 90);
                        // Only x from 1 to 194 counts as a position on the way. Zero may be the
                        // square clipped at the left edge, and 200 is where it ends.
                        if (x > 0 && x < 195) seen.Add(x);
                        // At least three distinct positions must be seen before the square rests
                        // at 200, so the window showed frames in between and not only the start
                        // and the end.
                        return seen.Count >= 3 && x == 200;
                    }, 20000), "frames seen on the way: " + string.Join(",", seen));
                }
            }
        }

        [Fact]
        public void AResizedWindowResizesTheSwapChain()
        {
            using (var form = new Form { ClientSize = new Size(320, 180), FormBorderStyle = FormBorderStyle.None })
            using (var f = new GDIFactory(new GraphicsRational(30, 1)))
            {
                form.Show();
                Application.DoEvents();
                var win = new HwndWindow(form.Handle);
                // The client size is read when the wrapper is made, before any resize.
                Assert.Equal(new GraphicsSize(320, 180), win.ClientSize);
                using (var dest = new GraphicsSwapChainDestination(f.Device, win, 0))
                {
                    int changes = 0;
                    dest.SizeChanged += (s, e) => changes++;
                    form.ClientSize = new Size(400, 300);
                    Application.DoEvents();
                    // The new size reaches the wrapper only through UpdateClientSize.
                    win.UpdateClientSize();
                    Assert.Equal(new GraphicsSize(400, 300), win.ClientSize);
                    // One resize must raise SizeChanged exactly once.
                    Assert.Equal(1, changes);
                }
            }
        }
    }
}
