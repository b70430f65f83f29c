using System;
using System.Drawing;
using D2DEngine;
using GraphicsEngine;
using Xunit;

namespace D2DEngine.Tests
{
    /// <summary>The GDI device's drawing rules the rendered titles rest on.</summary>
    public class GdiContextTests : IDisposable
    {
        readonly GDIDevice device = new GDIDevice(new GraphicsRational(30, 1));
        readonly GraphicsCompositionBase comp;
        readonly GraphicsContext ctx;
        readonly GraphicsSurface surface;

        public GdiContextTests()
        {
            comp = new GraphicsCompositionBase(device);
            ctx = device.GetContext();
            surface = device.CreateSurface(GraphicsSurfaceProperties.Create(new GraphicsSize(200, 100), GraphicsSurfaceType.RenderTarget));
        }

        public void Dispose()
        {
            surface.Dispose();
            comp.Dispose();
            device.Dispose();
        }

        GraphicsBrush SolidBrush(ColorF c)
        {
            return new GraphicsBrush(comp) { Type = GraphicsBrushType.Color, Color = c };
        }

        Bitmap Pixels()
        {
            // the surface is read through Lock, as GDIHelper.ToBitmap does for any device
            return GDIHelper.ToBitmap(surface);
        }

        [Fact]
        public void AGradientStartsAtTheShapeNotAtTheSurfaceOrigin()
        {
            var br = new GraphicsBrush(comp) { Type = GraphicsBrushType.LinearGradient, StartPoint = new GraphicsVector2(0, 0), EndPoint = new GraphicsVector2(1, 0) };
            br.Stops.Clear();
            br.Stops.Add(GraphicsGradientStop.Create(0, ColorF.FromARGB(1, 0, 0, 1)));
            br.Stops.Add(GraphicsGradientStop.Create(1, ColorF.FromARGB(1, 1, 1, 0)));
            ctx.Clear(surface, ColorF.Transparent);
            ctx.BeginRender(surface);
            ctx.FillRectangle(new GraphicsRectangleProperties { Rectangle = new GraphicsRectangleF(50, 0, 100, 100), Brush = br });
            ctx.EndRender();
            using (var b = Pixels())
            {
                Color start = b.GetPixel(53, 50), end = b.GetPixel(146, 50);
                Assert.True(start.B > 220 && start.R < 30, "start " + start);
                Assert.True(end.R > 220 && end.B < 30, "end " + end);
                Assert.Equal(0, b.GetPixel(40, 50).A);
            }
        }

        [Fact]
        public void TextWithoutStrokeBrushOrThicknessIsFilledOnly()
        {
            var white = SolidBrush(ColorF.White);
            var props = new GraphicsTextProperties(FontFamily.GenericSansSerif.Name, 60, GraphicsFontWeight.Bold, GraphicsFontStyle.Normal, null, null, 0, SolidBrush(ColorF.Black), 200, 100);
            foreach (var stroke in new[] { null, white })
            {
                props.StrokeBrush = stroke;
                ctx.Clear(surface, ColorF.Transparent);
                using (var t = device.CreateText(props))
                {
                    t.Text = "HH";
                    ctx.BeginRender(surface);
                    ctx.DrawText(t, 10, 10);
                    ctx.EndRender();
                }
                using (var b = Pixels())
                {
                    Assert.True(Util.Count(b, new Rectangle(0, 0, 200, 100), c => c.A > 200 && c.R < 40) > 200, "no fill");
                    Assert.False(Util.Any(b, new Rectangle(0, 0, 200, 100), c => c.A > 100 && c.R > 200), "an outline was drawn");
                }
            }
        }
    }
}
