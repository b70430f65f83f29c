using System;
using System.Drawing;
using System.IO;
using D2DEngine;
using GraphicsEngine;
using Xunit;

namespace D2DEngine.Tests
{
    /// <summary>A title rendered to an image through the GDI factory, as a caller does it.</summary>
    public class GdiRenderTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "d2d-tests-" + Guid.NewGuid().ToString("N"));

        public GdiRenderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        const string Xml = @"<Composition Width=""320"" Height=""240"">
  <Layer Name=""L1"" Dimensions=""320,240,0"">
    <Layer.Composition>
      <Composition Width=""320"" Height=""240"">
        <Rectangle Name=""R"" Dimensions=""100,50,0"" Location=""10,10,0"">
          <Rectangle.Fill><Brush Color=""#FFFF0000"" /></Rectangle.Fill>
        </Rectangle>
        <Line Name=""L"" Dimensions=""60,30,0"" Location=""120,60,0"" StrokeThickness=""4"" EndPoint=""1,1"">
          <Line.Stroke><Brush Color=""#FF0000FF"" /></Line.Stroke>
        </Line>
        <Ellipse Name=""E"" Dimensions=""100,60,0"" Location=""200,150,0"">
          <Ellipse.Fill>
            <Brush Type=""LinearGradient"" EndPoint=""1,0"">
              <Brush.Stops>
                <GradientStop Color=""#FF0000FF"" />
                <GradientStop Position=""1"" Color=""#FFFFFF00"" />
              </Brush.Stops>
            </Brush>
          </Ellipse.Fill>
        </Ellipse>
        <Image Name=""Pic"" Location=""200,10,0""><Image.Bitmap><Bitmap Source=""{0}"" /></Image.Bitmap></Image>
        <TextBlock Name=""T"" Location=""150,100,0"" Text=""Hello"" FontSize=""32"" />
        <QRCode Name=""Q"" Location=""10,100,0"" Dimensions=""120,120,0"" Text=""{1}"" />
      </Composition>
    </Layer.Composition>
  </Layer>
</Composition>";

        const string QrText = "NortaRix QR 二维码 42";

        /// <summary>Opens the title on the GDI factory and takes frames from a scaled destination
        /// until the image (loaded in the background) is in them.</summary>
        Bitmap RenderTitle()
        {
            string png = Path.Combine(dir, "green.png");
            using (var b = new Bitmap(40, 40))
            {
                using (var g = Graphics.FromImage(b)) g.Clear(Color.Lime);
                b.Save(png);
            }
            string xml = Path.Combine(dir, "title.xml");
            File.WriteAllText(xml, string.Format(Xml, png, QrText));

            using (var f = new GDIFactory(new GraphicsRational(30, 1)))
            {
                var result = new OpenResult();
                var dest = new GraphicsScaledDestination(f.Device, new GraphicsSize(320, 240));
                Bitmap frame = null;
                // the instance goes first: once it is off the renderer no frame is in flight
                using (dest)
                using (var inst = f.OpenInstance(xml, result))
                {
                    Assert.True(result.IsOK, result.Message);
                    inst.AddDestination(dest);
                    Assert.True(Util.WaitFor(() =>
                    {
                        var data = dest.GetData();
                        if (data == null) return false;
                        frame?.Dispose();
                        frame = new Bitmap(new MemoryStream(data));
                        return frame.GetPixel(250, 60).ToArgb() == Color.Lime.ToArgb();
                    }, 20000), "the image never showed in a frame");
                }
                return frame;
            }
        }

        [Fact]
        public void AnXmlTitleRendersToAPngWithItsObjectsInPlace()
        {
            using (var frame = RenderTitle())
            {
                Assert.Equal(320, frame.Width);
                Assert.Equal(Color.Red.ToArgb(), frame.GetPixel(60, 35).ToArgb());
                // the gradient runs blue to yellow across the ellipse, not from the frame's origin
                Color left = frame.GetPixel(212, 180), right = frame.GetPixel(288, 180);
                Assert.True(left.B > 180 && left.R < 80, "left of the ellipse: " + left);
                Assert.True(right.R > 180 && right.G > 180 && right.B < 80, "right of the ellipse: " + right);
                Assert.True(Util.Any(frame, new Rectangle(145, 70, 10, 10), c => c.B > 200 && c.R < 60 && c.G < 60), "no line pixel");
                Assert.True(Util.Count(frame, new Rectangle(150, 100, 120, 50), c => c.A > 200 && c.R < 60 && c.G < 60 && c.B < 60) > 100, "no text");
                Assert.Equal(0, frame.GetPixel(310, 230).A);
            }
        }

        [Fact]
        public void AQrCodeObjectRendersItsTextReadableByZXing()
        {
            using (var frame = RenderTitle())
            using (var code = new Bitmap(160, 160))
            {
                using (var g = Graphics.FromImage(code))
                {
                    g.Clear(Color.White);
                    g.DrawImage(frame, new Rectangle(20, 20, 120, 120), new Rectangle(10, 100, 120, 120), GraphicsUnit.Pixel);
                }
                var reader = new ZXing.BarcodeReader();
                reader.Options.PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE };
                var read = reader.Decode(code);
                Assert.NotNull(read);
                Assert.Equal(QrText, read.Text);
            }
        }
    }
}
