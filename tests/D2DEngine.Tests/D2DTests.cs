using System;
using System.IO;
using D2DEngine;
using GraphicsEngine;
using Xunit;

namespace D2DEngine.Tests
{
    /// <summary>The Direct2D factory (Windows-only) and its projection math (anywhere).</summary>
    public class D2DTests
    {
        [Fact]
        public void WithoutDirect3DTheFactoryReportsTheFailure()
        {
            string xml = Path.Combine(Path.GetTempPath(), "d2d-nodev-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(xml, "<Composition Width=\"320\" Height=\"240\" />");
            try
            {
                using (var f = new D2DFactory(new GraphicsRational(30, 1)))
                {
                    Assert.Null(f.Device);
                    var result = new OpenResult();
                    Assert.Null(f.CreateDevice(result));
                    Assert.False(result.IsOK);
                    Assert.Contains("DirectX", result.Message);
                    var open = new OpenResult();
                    Assert.Null(f.OpenInstance(xml, open));
                    Assert.False(open.IsOK);
                }
            }
            finally
            {
                File.Delete(xml);
            }
        }

        static GraphicsTransformProperties Transform(float scale, float rotateZ)
        {
            var p = new GraphicsTransformProperties();
            p.Scale = new GraphicsVector(scale, scale, 1);
            p.OwnerScale = new GraphicsVector(1, 1, 1);
            p.Rotate = new GraphicsVector(0, 0, rotateZ);
            return p;
        }

        [Fact]
        public void TheProjectedBoundsFollowScaleAndRotation()
        {
            var vp = new GraphicsSize(1920, 1080);
            var item = new GraphicsSize(960, 540);

            var r = new D3D11Transform(Transform(1, 0)).ProjectRectangle(vp, item);
            Assert.Equal(0, r.X, 1);
            Assert.Equal(0, r.Y, 1);
            Assert.Equal(960, r.Width, 1);
            Assert.Equal(540, r.Height, 1);

            // half size stays centred on the item
            r = new D3D11Transform(Transform(0.5f, 0)).ProjectRectangle(vp, item);
            Assert.Equal(240, r.X, 1);
            Assert.Equal(135, r.Y, 1);
            Assert.Equal(480, r.Width, 1);
            Assert.Equal(270, r.Height, 1);

            // a quarter turn about the item's centre swaps width and height
            r = new D3D11Transform(Transform(1, (float)(Math.PI / 2))).ProjectRectangle(vp, item);
            Assert.Equal(210, r.X, 1);
            Assert.Equal(-210, r.Y, 1);
            Assert.Equal(540, r.Width, 1);
            Assert.Equal(960, r.Height, 1);
        }
    }
}
