/*
 * Checks that title files round-trip in memory through an Encryption handed to Open. Each test
 * builds source files in its own temp folder, writes a title by setting HeadInfo, then the content
 * list, then calling Save. It opens the bytes again to check the head, the thumbnail and the
 * extracted content. Extraction only works after a Validation is set. Opening by path with no
 * Encryption must end in a DllNotFoundException that names TaldeFenKey.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using TaldeFen;
using VZUtils;
using Xunit;

namespace TaldeFen.Tests
{
    /// <summary>Title files written and read back through a caller's Encryption (the key library is not here).</summary>
    public class NortaRixTitleFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
        /// deletes it with everything in it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "taldefen-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Writing and reading share this key; a title written with it does not open under "other
        /// key".
        /// </summary>
        readonly Encryption enc = new TestEncryption("caller key");

        // Mono: the runner's exit watcher starts the timer scheduler while the process shuts down,
        // which aborts it; started here, it is already running then.
        static NortaRixTitleFileTests() => System.Threading.Tasks.Task.Delay(1).Wait();

        public NortaRixTitleFileTests()
        {
            Directory.CreateDirectory(dir);
            // Temp_Folder is static, so each constructor points it into this instance's folder
            // again.
            NortaRixTitleFile.Temp_Folder = Path.Combine(dir, "res");
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Builds the Encryption that every Open call in these tests receives, except the one that
        /// opens by path, on VZAes with a string key.
        /// </summary>
        class TestEncryption : Encryption
        {
            readonly VZAes aes;
            public TestEncryption(string key) { aes = new VZAes(key); }
            public byte[] Encrypt(byte[] source) => aes.EncryptBytesToBytes_Aes(source);
            public byte[] Decrypt(byte[] source) => aes.DecryptBytesFromBytes_Aes(source);
        }

        /// <summary>
        /// The bytes are seeded from the name's hash, so a given name gives the same content within
        /// one process. Returns the full path under src.
        /// </summary>
        string MakeFile(string name, int size)
        {
            var path = Path.Combine(dir, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var bytes = new byte[size];
            new Random(name.GetHashCode()).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Only the byte array leaves this method; the file is disposed at the end of the using
        /// block.
        /// </summary>
        byte[] WriteTitle(HeadInfo head, params string[] files)
        {
            var stream = new MemoryStream();
            using (var file = NortaRixTitleFile.Open(stream, FileMode.Create, FileAccess.Write, enc))
            {
                file.HeadInfo = head;
                file.SetContentFromUriList(files.ToList());
                file.Save();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Extraction throws "The Validation is null" unless one is set, so every read sets
        /// DefaultValidation("uid-1"). The caller disposes the result.
        /// </summary>
        NortaRixTitleFile Read(byte[] title)
        {
            var file = NortaRixTitleFile.Open(new MemoryStream(title), FileMode.Open, FileAccess.Read, enc);
            file.Validation = new DefaultValidation("uid-1");
            return file;
        }

        [Fact]
        public void TitlesAreWrittenAndReadBackThroughTheCallersEncryption()
        {
            // XAML with a resource and its thumbnail: the extracted title's Source points at the unpacked resource.
            var res = MakeFile("bg.png", 4000);
            // The thumbnail is the XAML file's name plus ".jpg"; Thumbnail must return exactly its
            // bytes.
            var jpg = MakeFile("lower.xaml.jpg", 600);
            var xaml = Path.Combine(dir, "src", "lower.xaml");
            // The Source path is not where bg.png lies. After extraction it must lead to a file
            // with bg.png's bytes.
            File.WriteAllText(xaml, "<Grid xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Image Source=\"D:/work/bg.png\" /></Grid>");
            var title = WriteTitle(new HeadInfo { no = "t1", name = "下三分之一", author = "a" }, xaml, res, jpg);
            // A written title starts with these three fixed bytes.
            Assert.Equal(new byte[] { (byte)'g', 248, (byte)'>' }, title.Take(3));
            using (var file = Read(title))
            {
                // The type XAML comes from the .xaml file, and the non-ASCII name must survive the
                // round trip.
                Assert.Equal((TitleType.XAML, "t1", "下三分之一"), (file.HeadInfo.titleType, file.HeadInfo.no, file.HeadInfo.name));
                Assert.Equal(File.ReadAllBytes(jpg), file.Thumbnail);
                // The output takes the given name plus the type's extension, giving "lower.xaml".
                // Later cases give "score.gtzip", "x.config" and "x.dll".
                var path = file.GetOriginTitleToTemp("lower");
                Assert.Equal("lower.xaml", Path.GetFileName(path));
                var source = XElement.Load(path).Elements().Single().Attribute("Source").Value;
                Assert.Equal(File.ReadAllBytes(res), File.ReadAllBytes(source));
            }

            // GT: a .gtzip package whose /thumbnail.png is the thumbnail.
            var gt = Path.Combine(dir, "src", "score.gtzip");
            var png = MakeFile("thumbnail.png", 900);
            // A package with one part, /thumbnail.png. The title's thumbnail is taken from that
            // part.
            using (var package = Package.Open(gt, FileMode.Create))
            using (var part = package.CreatePart(new Uri("/thumbnail.png", UriKind.Relative), "image/png").GetStream())
                part.Write(File.ReadAllBytes(png), 0, 900);
            using (var file = Read(WriteTitle(new HeadInfo { no = "t2" }, gt)))
            {
                Assert.Equal(TitleType.GT, file.HeadInfo.titleType);
                Assert.Equal(File.ReadAllBytes(png), file.Thumbnail);
                var path = file.GetOriginTitleToTemp("score");
                Assert.Equal("score.gtzip", Path.GetFileName(path));
                Assert.Equal(File.ReadAllBytes(gt), File.ReadAllBytes(path));
            }

            // A virtual set and a DLL title, each handed over as a list of its one file.
            foreach (var (src, type, ext) in new[] { (MakeFile("set.xml", 700), TitleType.VirtualSet, ".config"), (MakeFile("title.dll", 3000), TitleType.DLL, ".dll") })
            {
                using (var file = Read(WriteTitle(new HeadInfo { no = "t3" }, src)))
                {
                    Assert.Equal(type, file.HeadInfo.titleType);
                    // With no thumbnail source, Thumbnail is an empty array, not null.
                    Assert.Empty(file.Thumbnail);
                    var path = file.GetOriginTitleToTemp("x");
                    // A .xml source comes back as VirtualSet with the .config extension.
                    Assert.Equal("x" + ext, Path.GetFileName(path));
                    Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(path));
                }
            }
        }

        [Fact]
        public void TitleOpenedForReadWriteIsSavedInPlace()
        {
            var src = MakeFile("rw.xml", 700);
            var stream = new MemoryStream();
            var title = WriteTitle(new HeadInfo { no = "t1", name = "a" }, src);
            stream.Write(title, 0, title.Length);
            // The copied title must be read from the start.
            stream.Position = 0;
            using (var file = NortaRixTitleFile.Open(stream, FileMode.Open, FileAccess.ReadWrite, enc))
            {
                var head = file.HeadInfo;
                // The new name is longer than the old one, so the saved head grows, and the
                // content written before must still extract unchanged.
                head.name = "a longer name";
                file.HeadInfo = head;
                file.Save();
            }
            // MemoryStream.ToArray still works after the stream is disposed.
            using (var file = Read(stream.ToArray()))
            {
                Assert.Equal("a longer name", file.HeadInfo.name);
                Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(file.GetOriginTitleToTemp("x")));
            }
        }

        [Fact]
        public void OpeningByPathReportsTheMissingKeyLibrary()
        {
            var path = Path.Combine(dir, "t.sam");
            File.WriteAllBytes(path, WriteTitle(new HeadInfo { no = "t" }, MakeFile("k.xml", 10)));
            // Every exception on the chain is walked to the innermost one, because the wrapper
            // type is not asserted.
            var ex = Assert.ThrowsAny<Exception>(() => NortaRixTitleFile.Open(path, FileMode.Open, FileAccess.Read));
            var inner = ex;
            while (inner.InnerException != null)
                inner = inner.InnerException;
            Assert.IsType<DllNotFoundException>(inner);
            Assert.Contains("TaldeFenKey", inner.Message);
        }

        [Fact]
        public void ExtractionNeedsAValidationAndRejectsOtherFilesAndKeys()
        {
            var title = WriteTitle(new HeadInfo { no = "t" }, MakeFile("v.xml", 10));
            using (var file = NortaRixTitleFile.Open(new MemoryStream(title), FileMode.Open, FileAccess.Read, enc))
                Assert.Equal("The Validation is null", Assert.Throws<Exception>(() => file.GetOriginTitle()).Message);
            // A wrong key may fail with any exception type.
            Assert.ThrowsAny<Exception>(() => NortaRixTitleFile.Open(new MemoryStream(title), FileMode.Open, FileAccess.Read, new TestEncryption("other key")));
            // Only the first two bytes match a title's start; Open rejects the rest with a plain
            // Exception.
            Assert.Throws<Exception>(() => NortaRixTitleFile.Open(new MemoryStream(new byte[] { 0x67, 0xF8, 0xBC, 1 }), FileMode.Open, FileAccess.Read, enc));
            using (var file = NortaRixTitleFile.Open(new MemoryStream(), FileMode.Create, FileAccess.Write, enc))
            {
                file.HeadInfo = new HeadInfo();
                // A .txt file is refused as title content.
                Assert.Throws<Exception>(() => file.SetContentFromPath(MakeFile("a.txt", 1)));
            }
        }
    }
}
