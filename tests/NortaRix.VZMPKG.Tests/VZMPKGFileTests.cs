/*
 * Round-trips material packages through VZMPKGFile. Source files with random content are packed
 * under a HeadInfo, read back through GetType, GetHeadInfo, Thumbnail and GetOriginTitleToTemp,
 * and compared byte for byte. Each test instance works in its own temp folder, which is created in
 * the constructor, also used as VZMPKGFile.Temp_Folder, and deleted in Dispose. Packing sets
 * HeadInfo and content before Save, and extraction needs a Validation set first. Other tests cover
 * a caller's Encryption, rewriting an opened package in place, expired material, and package
 * numbers that try to leave the output folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using NortaRix.VZMPKG;
using VZUtils;
using Xunit;

namespace NortaRix.VZMPKG.Tests
{
    /// <summary>Material packages written and read back through VZMPKGFile, on files the tests make.</summary>
    public class VZMPKGFileTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and no
        /// files are shared.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "vzmpkg-" + Guid.NewGuid().ToString("N"));

        // Mono: the runner's exit watcher starts the timer scheduler while the process shuts down,
        // which aborts it; started here, it is already running then.
        static VZMPKGFileTests() => System.Threading.Tasks.Task.Delay(1).Wait();

        public VZMPKGFileTests()
        {
            Directory.CreateDirectory(dir);
            // Temp_Folder is set through the type, not an instance, so this points all VZMPKGFile
            // use during the test at the test's own folder.
            VZMPKGFile.Temp_Folder = Path.Combine(dir, "res");
        }

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>A caller's own encryption, as the stream overloads take it.</summary>
        class TestEncryption : Encryption
        {
            /// <summary>
            /// Encrypt and Decrypt both go through one VZAes made from the key string. The test
            /// writes and reads with the same instance and uses a different key to show that
            /// reading then fails.
            /// </summary>
            readonly VZAes aes;
            public TestEncryption(string key) { aes = new VZAes(key); }
            public byte[] Encrypt(byte[] source) => aes.EncryptBytesToBytes_Aes(source);
            public byte[] Decrypt(byte[] source) => aes.DecryptBytesFromBytes_Aes(source);
        }

        /// <summary>
        /// A Validation that allows a package only while its expireTime, in ticks, is later than
        /// now. It counts each Use call, so a test can check that a refused extraction was not
        /// counted.
        /// </summary>
        class Refusing : Validation
        {
            public int Used;
            public bool IsVisible(VZMPKGFile file) => true;
            public bool IsAvailable(VZMPKGFile file) => file.HeadInfo.expireTime > DateTime.UtcNow.Ticks;
            public bool IsAvailable(HeadInfo head) => head.expireTime > DateTime.UtcNow.Ticks;
            public void Use(VZMPKGFile file) => Used++;
        }

        /// <summary>
        /// Seeding Random with the name's hash fills the file with arbitrary bytes of the given
        /// size. The tests only compare against the written file, so the exact content does not
        /// matter.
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

        string Pack(HeadInfo head, params string[] files)
        {
            // The package is named after head.no, so two Pack calls with the same no in one test
            // write the same file.
            var pkg = Path.Combine(dir, head.no + ".vzmpkg");
            using (var file = VZMPKGFile.Open(pkg, FileMode.Create, FileAccess.Write))
            {
                file.HeadInfo = head;
                // One file goes through SetContentFromPath; two or more go through
                // SetContentFromUriList, which is how the virtual set and the XAML title are
                // packed.
                if (files.Length == 1)
                    file.SetContentFromPath(files[0]);
                else
                    file.SetContentFromUriList(files.ToList());
                file.Save();
            }
            return pkg;
        }

        string Extract(string pkg, out byte[] thumbnail)
        {
            using (var file = VZMPKGFile.Open(pkg, FileMode.Open, FileAccess.Read))
            {
                // Thumbnail is read before extraction. Validation is set right before
                // GetOriginTitleToTemp, because extraction throws without one.
                thumbnail = file.Thumbnail;
                file.Validation = new DefaultValidation("uid-1");
                // Returns the main file's path, which the tests expect in an output subfolder
                // named after the package no, e.g. out/img1/img1.png.
                return file.GetOriginTitleToTemp(Path.Combine(dir, "out"));
            }
        }

        [Fact]
        public void MaterialsArePackedAndExtractedAsTheyWere()
        {
            // An image: header, thumbnail (the image itself) and the file come back.
            var png = MakeFile("logo.png", 3000);
            // A decimal price and a non-ASCII name check that header fields survive the round trip
            // unchanged.
            var pkg = Pack(new HeadInfo { no = "img1", ext = ".png", type = PKGSourceType.Image, name = "台标", price = 9.5m, expireMode = ExpireMode.Trial, getmode = GetMode.Free }, png);
            Assert.Equal(PKGSourceType.Image, VZMPKGFile.GetType(pkg));
            // Null encryption reads packages written by Pack, which opens them without an
            // Encryption.
            var head = VZMPKGFile.GetHeadInfo(pkg, null);
            Assert.Equal(("img1", ".png", "台标", 9.5m, ExpireMode.Trial, GetMode.Free), (head.no, head.ext, head.name, head.price, head.expireMode, head.getmode));
            var main = Extract(pkg, out var thumbnail);
            // For a single image, the main file is named from no plus ext (img1.png), not from the
            // source name logo.png.
            Assert.Equal(Path.Combine(dir, "out", "img1", "img1.png"), main);
            Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(main));
            Assert.Equal(File.ReadAllBytes(png), thumbnail);

            // A video: no thumbnail.
            var mp4 = MakeFile("clip.mp4", 200000);
            main = Extract(Pack(new HeadInfo { no = "v1", ext = ".mp4", type = PKGSourceType.Video }, mp4), out thumbnail);
            Assert.Equal(File.ReadAllBytes(mp4), File.ReadAllBytes(main));
            // The thumbnail must be empty, not null, since Assert.Empty throws on null.
            Assert.Empty(thumbnail);

            // A virtual set of several files: config.xml is the main file, *thumbnail.jpg the thumbnail.
            var set = new[] { MakeFile("config.xml", 500), MakeFile("studio.png", 4000), MakeFile("Set_Thumbnail.jpg", 700) };
            // With ext .xml and config.xml in the list, config.xml becomes the main file, and
            // every entry keeps its own name under out/vs1.
            main = Extract(Pack(new HeadInfo { no = "vs1", ext = ".xml", type = PKGSourceType.VirtualSet }, set), out thumbnail);
            Assert.Equal(Path.Combine(dir, "out", "vs1", "config.xml"), main);
            foreach (var f in set)
                Assert.Equal(File.ReadAllBytes(f), File.ReadAllBytes(Path.Combine(dir, "out", "vs1", Path.GetFileName(f))));
            // The mixed-case Set_Thumbnail.jpg is still taken as the thumbnail, so the name match
            // ignores case.
            Assert.Equal(File.ReadAllBytes(set[2]), thumbnail);

            // A XAML title: its Source points at the resource, unpacked beside it; *.xaml.jpg is the thumbnail.
            var res = MakeFile("bg.png", 5000);
            var jpg = MakeFile("news.xaml.jpg", 800);
            var xaml = Path.Combine(dir, "src", "news.xaml");
            // Source holds an absolute Windows path to bg.png. After extraction it must point at
            // the unpacked copy, which the asserts below check by reading bytes through it.
            File.WriteAllText(xaml, "<Canvas xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Image Source=\"C:\\titles\\bg.png\" /><TextBlock Text=\"新闻\" /></Canvas>");
            main = Extract(Pack(new HeadInfo { no = "x1", ext = ".xaml", type = PKGSourceType.XAML }, xaml, res, jpg), out thumbnail);
            Assert.Equal(Path.Combine(dir, "out", "x1", "news.xaml"), main);
            var root = XElement.Load(main);
            var source = root.Elements().First().Attribute("Source").Value;
            Assert.Equal(File.ReadAllBytes(res), File.ReadAllBytes(source));
            // The other element's text, non-ASCII included, must come through the Source rewrite
            // unchanged.
            Assert.Equal("新闻", root.Elements().Last().Attribute("Text").Value);
            Assert.Equal(File.ReadAllBytes(res), File.ReadAllBytes(Path.Combine(dir, "out", "x1", "bg.png")));
            Assert.Equal(File.ReadAllBytes(jpg), thumbnail);

            // Availability checking on and no validation set: extraction refuses.
            using (var file = VZMPKGFile.Open(pkg, FileMode.Open, FileAccess.Read))
            {
                // pkg is still the image package from the start of this test. A freshly opened
                // file has no validation.
                Assert.Null(file.Validation);
                // The exact message text is asserted, so this breaks if the message in VZMPKGFile
                // changes.
                Assert.Equal("The Validation is null", Assert.Throws<Exception>(() => file.GetOriginTitleToTemp(Path.Combine(dir, "refused"))).Message);
            }
        }

        [Fact]
        public void ChangedHeadIsReadBackWithTheCallersEncryption()
        {
            var enc = new TestEncryption("caller key");
            var png = MakeFile("a.png", 1000);
            var pkg = Path.Combine(dir, "a.vzmpkg");
            // The stream overload takes the Encryption. FileMode and FileAccess are passed again
            // alongside the already opened stream.
            using (var file = VZMPKGFile.Open(new FileStream(pkg, FileMode.Create, FileAccess.Write), FileMode.Create, FileAccess.Write, enc))
            {
                file.HeadInfo = new HeadInfo { no = "a", ext = ".png", type = PKGSourceType.Image, maxUseCount = 1 };
                file.SetContentFromPath(png);
                file.Save();
            }

            // ChangeHeadInfo rewrites the header through a callback, using the same key. The
            // asserts below show that no and the content stay as they were while name and
            // maxUseCount go from 1 to 5.
            VZMPKGFile.ChangeHeadInfo(pkg, enc, h => { h.name = "改名"; h.maxUseCount = 5; });

            var head = VZMPKGFile.GetHeadInfo(pkg, enc);
            Assert.Equal(("a", "改名", 5), (head.no, head.name, head.maxUseCount));
            // An image's thumbnail is the image itself, so this also checks that the content
            // behind the rewritten header is intact.
            using (var file = VZMPKGFile.Open(new FileStream(pkg, FileMode.Open, FileAccess.Read), FileMode.Open, FileAccess.Read, enc))
                Assert.Equal(File.ReadAllBytes(png), file.Thumbnail);
            // Another key cannot read it.
            Assert.Throws<CryptographicException>(() => VZMPKGFile.GetHeadInfo(pkg, new TestEncryption("other key")));
        }

        [Fact]
        public void PackageOpenedForReadWriteIsRenamedAndSavedInPlace()
        {
            var png = MakeFile("rw.png", 2000);
            var pkg = Pack(new HeadInfo { no = "rw", ext = ".png", type = PKGSourceType.Image, name = "a" }, png);
            using (var file = VZMPKGFile.Open(pkg, FileMode.Open, FileAccess.ReadWrite))
            {
                // The header is read, changed and assigned back. The new name is longer, so the
                // saved header grows, and the content after it must still extract unchanged.
                var head = file.HeadInfo;
                head.name = "a longer name";
                file.HeadInfo = head;
                file.Save();
            }
            Assert.Equal("a longer name", VZMPKGFile.GetHeadInfo(pkg, null).name);
            Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(Extract(pkg, out _)));
        }

        [Fact]
        public void ExpiredMaterialIsNotExtractedNorCounted()
        {
            // expireTime is one day in the past in UTC ticks, which Refusing compares with
            // DateTime.UtcNow.Ticks.
            var pkg = Pack(new HeadInfo { no = "old", ext = ".png", type = PKGSourceType.Image, expireTime = DateTime.UtcNow.AddDays(-1).Ticks }, MakeFile("old.png", 100));
            var validation = new Refusing();
            using (var file = VZMPKGFile.Open(pkg, FileMode.Open, FileAccess.Read))
            {
                file.Validation = validation;
                // The refused extraction throws. Used stays 0 and no file appears, so the refusal
                // comes before anything is counted or written.
                Assert.Throws<Exception>(() => file.GetOriginTitleToTemp(Path.Combine(dir, "out")));
            }
            Assert.Equal(0, validation.Used);
            Assert.False(File.Exists(Path.Combine(dir, "out", "old", "old.png")));
        }

        [Fact]
        public void PackageNumberAndEntriesCannotLeaveTheTargetFolder()
        {
            // A no containing ../ would lead out of the output folder; extraction must reject it
            // with a message starting "invalid package no".
            var pkg = Pack(new HeadInfo { no = "../escape", ext = ".png", type = PKGSourceType.Image }, MakeFile("e.png", 100));
            using (var file = VZMPKGFile.Open(pkg, FileMode.Open, FileAccess.Read))
            {
                file.Validation = new DefaultValidation("u");
                Assert.StartsWith("invalid package no", Assert.Throws<Exception>(() => file.GetOriginTitleToTemp(Path.Combine(dir, "out"))).Message);
            }
        }
    }
}
