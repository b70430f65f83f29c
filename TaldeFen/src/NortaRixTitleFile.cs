/*
 * Reads and writes encrypted title files: a 3-byte signature, then an encrypted payload that
 * decrypts to an 8-byte header length, a JSON header and the title content. Opening with read
 * access copies the payload into memory and decrypts it at once, because choosing the title source
 * reads the header type. The header, its length and the content are each cut lazily from the
 * decrypted stream and cached in their own MemoryStream. Setters replace those caches, and Save
 * joins them, encrypts the result and rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using VZUtils;

namespace TaldeFen
{
    public class NortaRixTitleFile : IDisposable
    {
        private const int READ_BUFF_SIZE = 4096;

        /// <summary>
        /// This signature is written unencrypted at the start of every saved file and is checked on
        /// open; only the bytes after it are encrypted.
        /// </summary>
        static readonly byte[] NORTARIX_TITLE_FILE_FORMAT_SUFFIX = new byte[] { (byte)'g', (byte)248, (byte)'>' };

        /// <summary>
        /// Copied into each file's Validation at Open, so a later change affects only files opened
        /// afterwards.
        /// </summary>
        public static Validation GobalValidation = null;

        /// <summary>
        /// Root for the temporary resource folders that XAMLFiles creates when it extracts XAML
        /// titles.
        /// </summary>
        public static string Temp_Folder = Path.GetTempPath();

        /// <summary>
        /// This object owns fileStream: Dispose and the failure paths in Open and Save close it,
        /// including a stream passed in by the caller.
        /// </summary>
        private Stream fileStream;//文件.sam流
        private MemoryStream openStream;//从文件.sam流拿到的MemoryStream不加密
        private MemoryStream decryptionStream;//解密后的MemeroyStream 
        private MemoryStream headLenStream;//头部长度流
        private MemoryStream headStream;//从解密后流的头开始的一段Stream作为头
        private MemoryStream contentStream;//从解密后流头部之后的Stream
        /// <summary>
        /// Chosen from the header type on Open, or from the first content file's extension when
        /// content is set on a file that has none; it packages and unpacks Content.
        /// </summary>
        private ITitleSource titleSource = null;
        private string ID { get; set; }
        private Encryption encryption;//加密器
        public Validation Validation { get; set; }

        /// <summary>
        /// 初始化字幕编辑类
        /// </summary>
        /// <param name="encryption">加密器</param>
        private NortaRixTitleFile(Encryption encryption)
        {
            try
            {
                ID = Guid.NewGuid().ToString();
                // A null encryptor falls back to AESEncryption, whose constructor throws when
                // native key setup failed.
                if (encryption == null)
                {
                    encryption = new AESEncryption();
                }
                this.encryption = encryption;
            }
            catch
            {
                throw;
            }
        }

        public static bool IsNortaRixTitleFile(Stream stream)
        {
            // Reads from the current position and leaves the stream 3 bytes further on; Open
            // relies on that to copy only the payload after the signature.
            if (stream.Length < 3)
            {
                return false;
            }
            var bytes = new byte[NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length];
            stream.Read(bytes, 0, bytes.Length);
            return bytes.SequenceEqual(NORTARIX_TITLE_FILE_FORMAT_SUFFIX);
        }

        public static bool IsNortaRixTitleFile(string filePath)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return IsNortaRixTitleFile(fs);
            }
        }

        public static bool InitEncryption()
        {
            return AESEncryption.InitOK;
        }

        public static NortaRixTitleFile Open(Stream stream, FileMode mode, FileAccess access)
        {
            return Open(stream, mode, access, null);
        }

        public static NortaRixTitleFile Open(Stream stream, FileMode mode, FileAccess access, Encryption encryption)
        {
            NortaRixTitleFile file = null;
            try
            {
                file = new NortaRixTitleFile(encryption) { Validation = GobalValidation };
                file.path = "";
                file.fileStream = stream;
                // Without read access nothing is loaded and openStream stays null. HeadInfo must
                // then be assigned before content is set, because the factory reads HeadInfo, and
                // with no cached header that would try to decrypt an absent payload.
                if ((access & FileAccess.Read) == FileAccess.Read)
                {
                    file.openStream = new MemoryStream();
                    if (!IsNortaRixTitleFile(file.fileStream))
                    {
                        throw new Exception("文件格式不正确");
                    }
                    // The signature check has already consumed 3 bytes, so only the encrypted
                    // payload is copied.
                    file.fileStream.CopyTo(file.openStream);
                    file.openStream.Position = 0;
                    // Reading the header type here decrypts the whole payload, so a payload
                    // without a valid header length fails during Open rather than later.
                    file.titleSource = TitleSourceFactory.CreateTitleSource(file);
                }
                return file;
            }
            catch (Exception er)
            {
                if (file != null)
                {
                    // This also closes the caller's stream, since the file had already taken it as
                    // fileStream.
                    file.Dispose();
                }
                throw er;
            }
        }
        private string path = "";
        public static NortaRixTitleFile Open(string path, FileMode mode, FileAccess access)
        {
            try
            {
                var t = Open(new FileStream(path, mode, access), mode, access);
                t.path = path;
                return t;
            }
            catch
            {
                throw;
            }
        }
        #region 解密内容中的读取
        private long HeadLength
        {
            get
            {
                // On first access the first 8 decrypted bytes are read as an Int64 in machine byte
                // order and cached; the setter only replaces that cache.
                if (headLenStream == null)
                {
                    DecyptionStream.Position = 0;
                    var bytes = new byte[sizeof(Int64)];
                    DecyptionStream.Read(bytes, 0, bytes.Length);
                    var headLen = BitConverter.ToInt64(bytes, 0);
                    // The length must fit in the payload. For a 100-byte decrypted stream, values
                    // 0 to 92 are accepted, the header occupies bytes 8 to 8+len-1, and the
                    // content takes the rest.
                    if (DecyptionStream.Length < sizeof(Int64) || headLen < 0 || headLen > DecyptionStream.Length - sizeof(Int64))
                    {
                        throw new Exception("文件格式不正确");
                    }
                    headLenStream = new MemoryStream(bytes, false);
                }
                // The cached bytes are decoded on every read, so the result reflects any value set
                // through the setter.
                return BitConverter.ToInt64(headLenStream.ToArray(), 0);
            }
            set
            {
                var headLen = value;
                if (headLenStream != null)
                {
                    headLenStream.Close();
                }
                headLenStream = new MemoryStream(BitConverter.GetBytes(headLen), false);
            }
        }

        private MemoryStream DecyptionStream
        {
            get
            {
                // The whole payload is decrypted once, on first access; this needs openStream,
                // which exists only for files opened with read access.
                if (decryptionStream == null)
                {
                    var decycption = encryption.Decrypt(openStream.ToArray());
                    decryptionStream = new MemoryStream(decycption);
                }
                return decryptionStream;
            }
        }

        #endregion


        public HeadInfo HeadInfo
        {
            get
            {
                // The header is cut once, right after the 8-byte length; later reads, and any
                // header that has been assigned, use the cached bytes.
                if (headStream == null)
                {
                    var headLen = HeadLength;
                    var head = new byte[headLen];
                    DecyptionStream.Position = 8;
                    DecyptionStream.Read(head, 0, (int)headLen);
                    headStream = new MemoryStream(head, false);
                }
                // Each read deserialises a new object, so changes to the returned HeadInfo are
                // lost unless it is assigned back, as TitleSourceFactory does.
                return headStream.ToHead();
            }

            set
            {
                var bytes = value.ToBytes();
                if (headStream != null)
                {
                    headStream.Close();
                }
                // Touching Content first caches the content slice under the old header length;
                // once HeadLength changes, the slice would be cut at the wrong offset.
                if (openStream != null)
                {
                    Content.Position = 0;
                }
                // For a new file this also creates the length cache that Save requires.
                HeadLength = bytes.Length;
                headStream = new MemoryStream(bytes, false);
            }
        }

        public Stream Content
        {
            get
            {
                if (contentStream == null)
                {
                    var headLen = HeadLength;
                    // Example: 100 decrypted bytes with a 30-byte header give 100 - 30 - 8 = 62
                    // content bytes, starting at offset 38.
                    var src = new byte[DecyptionStream.Length - headLen - sizeof(Int64)];
                    DecyptionStream.Position = headLen + sizeof(Int64);
                    DecyptionStream.Read(src, 0, src.Length);
                    contentStream = new MemoryStream(src, false);
                }
                // Every read rewinds the shared cached stream, so callers that need their own
                // position should copy it, as the title sources do.
                contentStream.Position = 0;
                return contentStream;
            }
            private set
            {
                if (contentStream != null)
                {
                    contentStream.Close();
                }
                // The incoming stream is copied into a fresh MemoryStream and then closed, so the
                // setter takes ownership of the packaged stream.
                contentStream = new MemoryStream();
                value.Position = 0;
                value.CopyTo(contentStream);
                contentStream.Position = 0;
                if (value != null)
                {
                    value.Close();
                }
            }
        }

        public void SetContentFromPath(string titlePath)
        {
            if (string.IsNullOrEmpty(titlePath))
            {
                throw new ArgumentNullException("titlePath");
            }
            try
            {
                // An existing source is kept, so content replaced on a file opened for reading is
                // packaged by the type already in its header, whatever the new file's extension.
                if (titleSource == null)
                {
                    titleSource = TitleSourceFactory.CreateTitleSource(this, titlePath);
                }
                Content = titleSource.Package(titlePath);
            }
            catch (Exception er)
            {

                throw er;
            }
        }

        public void SetContentFromUriList(List<string> uriList)
        {
            if (uriList == null || uriList.Count == 0)
            {
                throw new ArgumentNullException("uriList is null or count=0");
            }
            var mainPath = "";
            // With several files, exactly one .xaml file (in any letter case) must be present, and
            // it decides the title type; a single file decides by its own extension.
            if (uriList.Count > 1)
            {
                var mainXamlFiles = uriList.Where(u => u.ToLower().EndsWith(".xaml"));
                if (mainXamlFiles.Count() == 0)
                {
                    throw new FileNotFoundException("没有找到.xaml字幕文件");
                }
                if (mainXamlFiles.Count() > 1)
                {
                    throw new Exception("请明确.xaml字幕文件");
                }
                mainPath = mainXamlFiles.First();
            }
            else
            {
                mainPath = uriList.First();
            }
            if (titleSource == null)
            {
                titleSource = TitleSourceFactory.CreateTitleSource(this, mainPath);
            }
            // The whole list goes to the source, which decides how many entries it accepts: GT
            // needs exactly one, while DLL and VirtualSet take the first.
            Content = titleSource.Package(uriList);
        }

        public byte[] Thumbnail
        {
            get
            {
                try
                {
                    // Returns null when no title source has been chosen yet, for example on a file
                    // opened without read access before content is set.
                    return titleSource?.ReadThumbnal();
                }
                catch (Exception er)
                {
                    throw er;
                }
            }
        }

        public void Save()
        {
            try
            {
                if (!fileStream.CanWrite)
                {
                    throw new Exception("file stream can't write");
                }
                // Save needs both header caches, so HeadInfo must have been read or assigned
                // first; the Content check cuts the content slice from the payload if it is not
                // yet cached.
                if (headStream == null)
                {
                    throw new ArgumentNullException("head stream is null");
                }
                if (headLenStream == null)
                {
                    throw new ArgumentNullException("head length stream is null");
                }
                if (Content == null)
                {
                    throw new ArgumentNullException("content stream is null");
                }
                // Layout before encryption is the 8-byte header length, then the header JSON, then
                // the content; a 30-byte header with 62 bytes of content gives 100 bytes.
                var contentBytes = headLenStream.ToArray().Concat(headStream.ToArray().Concat(contentStream.ToArray()).ToArray()).ToArray();
                var encrypedBytes = encryption.Encrypt(contentBytes);
                // Files opened for reading are truncated before being rewritten; otherwise the
                // bytes go at the stream's current position.
                if (openStream != null && fileStream.CanSeek)
                {
                    fileStream.Position = 0;
                    fileStream.SetLength(0);
                }
                fileStream.Write(NORTARIX_TITLE_FILE_FORMAT_SUFFIX, 0, 3);
                fileStream.Write(encrypedBytes, 0, encrypedBytes.Length);
            }
            catch (Exception err)
            {
                // Any failure disposes the object and closes fileStream and all caches before
                // rethrowing.
                this.Dispose();
                throw err;
            }
        }

        #region 展示及使用相关

        /// <summary>
        /// 获取字幕是否可见,不可见的情况下无法加载
        /// </summary>
        public bool Visible
        {
            get
            {
                if (Validation == null)
                {
                    throw new Exception("The Validation is null");
                }
                return Validation.IsVisible(this);
            }
        }
        /// <summary>
        /// 获取字幕是否有效,在过期的情况无法使用
        /// </summary>
        public bool Available
        {
            get
            {
                if (Validation == null)
                {
                    throw new Exception("The Validation is null");
                }
                return Validation.IsAvailable(this);
            }
        }
        /// <summary>
        /// 获取原始的字幕文件,先通过 Available 判断是否可用,如果可用再通过此方法获取原始字幕流,获取后就可以通过Use方法
        /// 废弃原始字幕流,对于gtzip,xaml等文件,后续返回的都是ZIP流
        /// </summary>
        /// <returns></returns>
        public Stream GetOriginTitle(bool checkAvailable = true)
        {
            // With checkAvailable false, validation is skipped entirely, including the Use call.
            if (checkAvailable)
            {
                if (Validation == null)
                {
                    throw new Exception("The Validation is null");
                }
            }
            if (HeadInfo == null)
            {
                throw new ArgumentNullException("HeadInfo");
            }
            if (Content == null)
            {
                throw new ArgumentNullException("content stream is null");
            }
            if (checkAvailable)
            {
                try
                {
                    // Runs the validator's availability check; only an exception from it stops
                    // extraction before the use is recorded.
                    _ = Available;
                }
                catch
                {
                    throw;
                }
                Validation.Use(this);
            }
            // For XAML titles this writes resources to a temp folder and returns the rewritten
            // main file; the other types return a copy of Content.
            return titleSource.SaveOriginTitle();
        }

        /// <summary>
        /// 生成至临时目录,注意先判断！！！
        /// </summary>
        /// <param name="name">生成的字幕名称,不用加后缀</param>
        /// <returns></returns>
        public string GetOriginTitleToTemp(string name, bool checkAvailable = true)
        {
            // Each call writes into a new GUID-named folder under the system temp path, so
            // repeated calls do not collide.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string path = Path.Combine(dir, name);
            // The extension follows the header type: XAML gives .xaml, GT gives .gtzip, DLL gives
            // .dll, and VirtualSet falls through to .config.
            path += HeadInfo.titleType == TitleType.XAML ? ".xaml" : HeadInfo.titleType == TitleType.GT ? ".gtzip" : HeadInfo.titleType == TitleType.DLL ? ".dll" : ".config";
            var stream = GetOriginTitle(checkAvailable);
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.CopyTo(fs);
                if (stream != null)
                {
                    stream.Close();
                }
                return path;
            }
        }

        #endregion
        public void Dispose()
        {
            if (fileStream != null)
            {
                fileStream.Close();
            }
            if (openStream != null)
            {
                openStream.Close();
            }
            if (decryptionStream != null)
            {
                decryptionStream.Close();
            }
            if (headLenStream != null)
            {
                headLenStream.Close();
            }
            if (headStream != null)
            {
                headStream.Close();
            }
            if (contentStream != null)
            {
                contentStream.Close();
            }
        }
    }
}
