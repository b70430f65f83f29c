/*
 * Opens one title stored as plain XML, as a zip package and as a folder, and checks each against
 * the same expected objects. It also checks that a truncated or missing file gives null with a
 * failed OpenResult, and that untyped and typed values are parsed from text. Titles are then saved
 * as zip, XML and folder and reopened. The raw parts of a package saved twice are checked for its
 * video, audio and image resources. Packages and folders share one layout: document.xml,
 * resources.xml, a thumbnail, and image data stored under a guid name.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using Xunit;

namespace GraphicsEngine.Tests
{
    /// <summary>Opening titles written as XML, zip package and folder; saving them again.</summary>
    public class DocumentTests : IDisposable
    {
        readonly string dir = TestUtil.NewDir();
        readonly TestFactory factory = new TestFactory();

        public void Dispose()
        {
            factory.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>
        /// The only brace pair is {0}, which string.Format fills with the bitmap source: an
        /// absolute path for plain XML, or the resource name for a package or folder. The
        /// storyboard names no event type, and CheckTitle expects it to be counted as TransitionIn.
        /// </summary>
        const string Xml = @"<Composition Width=""1280"" Height=""720"">
  <Layer Name=""L1"" Dimensions=""1280,720,0"">
    <Layer.Composition>
      <Composition Width=""1280"" Height=""720"">
        <TextBlock Name=""Title"" Location=""100,200,0"" Text=""Hello"" FontSize=""48"" />
        <Image Name=""Pic""><Image.Bitmap><Bitmap Source=""{0}"" /></Image.Bitmap></Image>
      </Composition>
    </Layer.Composition>
  </Layer>
  <Storyboard><Storyboard.Animations><Fly Object=""Title"" Duration=""0.5"" /></Storyboard.Animations></Storyboard>
</Composition>";

        /// <summary>
        /// Adds a part at a relative URI with the given content type. The using block closes the
        /// part's stream before the package itself is closed.
        /// </summary>
        static void WritePart(Package z, string uri, byte[] data, string mime)
        {
            using (var s = z.CreatePart(new Uri(uri, UriKind.Relative), mime).GetStream())
                s.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Applies the same checks to every form of the title. The source argument is the bitmap
        /// Source string the opened document is expected to carry.
        /// </summary>
        static void CheckTitle(GraphicsInstance inst, string source)
        {
            var c = inst.Composition;
            Assert.Equal(new GraphicsSize(1280, 720), c.Size);
            var t = TestUtil.Find<TextObject>(c, "Title");
            Assert.Equal("Hello", t.Text);
            Assert.Equal(new GraphicsVector(100, 200, 0), t.Location);
            Assert.Equal(48f, t.FontSize);
            var bmp = (GraphicsBitmapSource)TestUtil.Find<ImageObject>(c, "Pic").Bitmap;
            Assert.Equal(source, bmp.Source);
            // The image loads in the background, so the test waits up to 10 seconds before reading
            // FrameCount, which is 1 for a still PNG.
            Assert.True(bmp.WaitForImage(10000));
            Assert.Equal(1, bmp.FrameCount);
            Assert.Equal(1, c.GetStoryboard(GraphicsEventType.TransitionIn).Animations.Count);
        }

        [Fact]
        public void OpensXmlZipAndFolderDocumentsAndReportsABadFile()
        {
            string png = Path.Combine(dir, "pic.png");
            File.WriteAllBytes(png, TestUtil.Png());
            // One OpenResult is reused, and each open overwrites its IsOK and Message.
            var result = new OpenResult();

            string xml = Path.Combine(dir, "title.xml");
            File.WriteAllText(xml, string.Format(Xml, png));
            using (var inst = factory.OpenInstance(xml, result))
            {
                Assert.True(result.IsOK, result.Message);
                CheckTitle(inst, png);
            }

            // a package: the image is a part named by a guid, listed in resources.xml under the
            // name the document uses
            string key = "img\\pic.png", guid = Guid.NewGuid().ToString();
            // resources.xml maps the name used in the document, key, to the guid part holding the
            // image bytes.
            string res = "<resources><resource filename=\"" + key + "\"><source guid=\"" + guid + "\">pic.png</source></resource></resources>";
            string zip = Path.Combine(dir, "title.gtzip");
            // FileMode.Create replaces any earlier file, and disposing the package writes the zip
            // to disk.
            using (var z = Package.Open(zip, FileMode.Create))
            {
                WritePart(z, "/document.xml", Encoding.UTF8.GetBytes(string.Format(Xml, key)), "text/xml");
                WritePart(z, "/resources.xml", Encoding.UTF8.GetBytes(res), "text/xml");
                WritePart(z, "/" + guid, TestUtil.Png(), "application/octet-stream");
                WritePart(z, "/thumbnail.png", TestUtil.Png(), "image/png");
            }
            // The package is opened from a MemoryStream of its bytes rather than by path.
            using (var inst = factory.OpenInstance(new MemoryStream(File.ReadAllBytes(zip)), result))
            {
                Assert.True(result.IsOK, result.Message);
                CheckTitle(inst, key);
                // While the document is open, its package image sits in the device's bitmap cache
                // under the document's key.
                Assert.True(factory.Device.BitmapCache.IsExist(key));
            }
            // the package's images leave the cache with its document
            Assert.False(factory.Device.BitmapCache.IsExist(key));

            // The folder holds the package's parts as plain files with the same names.
            string folder = Path.Combine(dir, "folder");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "document.xml"), string.Format(Xml, key));
            File.WriteAllText(Path.Combine(folder, "resources.xml"), res);
            File.WriteAllBytes(Path.Combine(folder, guid), TestUtil.Png());
            File.WriteAllBytes(Path.Combine(folder, "thumbnail.png"), TestUtil.Png());
            using (var inst = factory.OpenInstance(folder, result))
            {
                Assert.True(result.IsOK, result.Message);
                CheckTitle(inst, key);
            }

            string bad = Path.Combine(dir, "bad.xml");
            // The root tag is cut off mid-attribute, so the XML cannot parse.
            File.WriteAllText(bad, "<Composition Width=\"12");
            Assert.Null(factory.OpenInstance(bad, result));
            Assert.False(result.IsOK);
            Assert.Null(factory.OpenInstance(Path.Combine(dir, "missing.gtzip"), result));
            Assert.False(result.IsOK);
        }

        [Fact]
        public void UntypedValuesReadAsVectorOnlyWithThreeParts()
        {
            // animation From/To are untyped: "1,2,3" is a vector, a single number stays a number
            Assert.Equal(new GraphicsVector(1, 2.5f, 3), GraphicsXML.CreateFromString(typeof(object), "1,2.5,3"));
            Assert.Equal(0.5f, GraphicsXML.CreateFromString(typeof(object), "0.5"));
            // When the type is GraphicsVector, two parts are enough and Z becomes 0.
            Assert.Equal(new GraphicsVector(4, 5, 0), GraphicsXML.CreateFromString(typeof(GraphicsVector), "4,5"));
            // A GraphicsVector2 takes exactly two parts.
            Assert.Equal(new GraphicsVector2(0.5f, 1), GraphicsXML.CreateFromString(typeof(GraphicsVector2), "0.5,1"));
        }

        [Fact]
        public void SavedZipXmlAndFolderOpenWithTheSameObjects()
        {
            string png = Path.Combine(dir, "pic.png");
            File.WriteAllBytes(png, TestUtil.Png());
            string zip = Path.Combine(dir, "saved.gtzip"), xml = Path.Combine(dir, "saved.xml"), folder = Path.Combine(dir, "saved");
            Directory.CreateDirectory(folder);
            using (var inst = TestUtil.MakeTitle(factory, png))
            {
                var t = TestUtil.Find<TextObject>(inst.Composition, "Title");
                t.FontSize = 48;
                // The test waits for the image to finish loading before saving.
                Assert.True(((GraphicsBitmapSource)TestUtil.Find<ImageObject>(inst.Composition, "Pic").Bitmap).WaitForImage(10000));

                // The thumbnail bytes are arbitrary markers, checked again after saving.
                var z = inst.Composition.ToZip(true);
                z.Thumbnail = new byte[] { 1, 2, 3 };
                z.Save(zip);
                inst.Composition.ToDocument().Save(xml);
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml(inst.Composition.ToDocument().ToXML());
                // The folder form is built from the same document XML, with its own marker
                // thumbnail.
                new GraphicsDocumentFolder(doc, factory.Device.BitmapCache, false) { Thumbnail = new byte[] { 4 } }.Save(folder);
            }
            // GetThumbnail reads the thumbnail back straight from the saved package file.
            Assert.Equal(new byte[] { 1, 2, 3 }, GraphicsDocumentZip.GetThumbnail(zip));

            var result = new OpenResult();
            // The same checks run on all three saved forms.
            foreach (string path in new[] { zip, xml, folder })
            {
                using (var inst = factory.OpenInstance(path, result))
                {
                    Assert.True(result.IsOK, path + ": " + result.Message);
                    var c = inst.Composition;
                    var source = ((GraphicsBitmapSource)TestUtil.Find<ImageObject>(c, "Pic").Bitmap).Source;
                    // the generalized package names its image by a new folder, keeping the file name
                    Assert.Equal(path == zip ? "pic.png" : png, path == zip ? Path.GetFileName(source.Replace('\\', '/')) : source);
                    CheckTitle(inst, source);
                }
            }
        }

        [Fact]
        public void AZipSavedTwiceKeepsItsImageVideoAndAudio()
        {
            // The video and audio files hold three dummy bytes each; they are copied into the
            // package, not decoded.
            string png = Path.Combine(dir, "pic.png"), clip = Path.Combine(dir, "clip.mp4"), music = Path.Combine(dir, "music.mp3");
            File.WriteAllBytes(png, TestUtil.Png());
            File.WriteAllBytes(clip, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(music, new byte[] { 4, 5, 6 });
            string zip = Path.Combine(dir, "second.gtzip");
            // the open title shows the image, so the package takes it into its resources
            using (var inst = TestUtil.MakeTitle(factory, png))
            {
                Assert.True(((GraphicsBitmapSource)TestUtil.Find<ImageObject>(inst.Composition, "Pic").Bitmap).WaitForImage(10000));
                var doc = new System.Xml.XmlDocument();
                doc.LoadXml("<Composition Width=\"1280\" Height=\"720\" AudioSource=\"" + music + "\"><Layer Name=\"L1\"><Layer.Composition>" +
                    "<Composition Width=\"1280\" Height=\"720\"><Image Name=\"Pic\"><Image.Bitmap><Bitmap Source=\"" + png + "\" /></Image.Bitmap></Image>" +
                    "<Video Name=\"Clip\" Source=\"" + clip + "\" /></Composition></Layer.Composition></Layer></Composition>");
                // The same zip object is saved twice, and the second file is the one inspected, so
                // resources gathered by the first save must still be written by the second.
                var z = new GraphicsDocumentZip(doc, factory.Device.BitmapCache, true);
                z.Save(Path.Combine(dir, "first.gtzip"));
                z.Save(zip);
            }
            // The package is opened read-only to look at its raw parts rather than through the
            // engine.
            using (var p = Package.Open(zip, FileMode.Open, FileAccess.Read))
            {
                // Reads one named part of the package and parses it as XML.
                Func<string, System.Xml.XmlDocument> load = name =>
                {
                    var x = new System.Xml.XmlDocument();
                    using (var s = new StreamReader(p.GetPart(new Uri(name, UriKind.Relative)).GetStream()))
                        x.LoadXml(s.ReadToEnd());
                    return x;
                };
                var saved = load("/document.xml");
                var video = saved.SelectSingleNode("//Layer//Video");
                Assert.NotNull(video);
                // The video's Source attribute is rewritten to the name of a part that exists
                // inside the package.
                Assert.True(p.PartExists(new Uri(video.Attributes["Source"].Value, UriKind.Relative)));
                var audio = saved.DocumentElement.Attributes["AudioSource"];
                Assert.NotNull(audio);
                // The composition's AudioSource is rewritten the same way.
                Assert.True(p.PartExists(new Uri(audio.Value, UriKind.Relative)));
                // the image is named as its resource is
                string source = saved.SelectSingleNode("//Bitmap").Attributes["Source"].Value;
                Assert.NotNull(load("/resources.xml").SelectSingleNode("resources/resource[@filename='" + source + "']"));
            }
        }

        [Fact]
        public void ASavedXmlDocumentLoadsWithAStandardXmlReader()
        {
            string xml = Path.Combine(dir, "title.xml");
            // An XML document saved from a format string is loaded back with the standard
            // XmlDocument reader.
            new GraphicsDocumentXML(string.Format(Xml, "pic.png")).Save(xml);
            var doc = new System.Xml.XmlDocument();
            doc.Load(xml);
            Assert.Equal("Composition", doc.DocumentElement.Name);
        }
    }
}
