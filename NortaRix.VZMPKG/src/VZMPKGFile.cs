/*
 * Reads and writes VZMPKG packages laid out as a three-byte marker, a 4-byte source type, an
 * 8-byte length of the encrypted head, the encrypted head, and then the encrypted content up to
 * the end. Opening for read copies everything after the type field into memory. Head and content
 * are then decrypted lazily and cached on first access. Saving rebuilds the whole layout from the
 * cached plain head bytes and a content stream. A per-type IMaterialSource packages and extracts
 * content, and a Validation gates extraction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NortaRix.VZMPKG
{
    public class VZMPKGFile : IDisposable
    {
        /// <summary>
        /// Marker that begins every package; IsNortaRixTitleFile checks it and Save and SaveAs
        /// write it first. Its length of 3 fixes the offsets of the type and head-length fields.
        /// </summary>
        private static readonly byte[] NORTARIX_TITLE_FILE_FORMAT_SUFFIX = new byte[] { 0x67, 0xF8, 0xBC };  //图层文件格式后缀
        private const int READ_BUFF_SIZE = 4096;

        /// <summary>
        /// Open copies this into each new file's Validation at that moment, so later changes do not
        /// reach files already open. IsAlive and IsAliveAndTrial read it directly and report not
        /// alive while it is null.
        /// </summary>
        public static Validation GobalValidation = null;
        public static string Temp_Folder = Path.GetTempPath();

        private Stream fileStream;
        /// <summary>
        /// Holds everything after the marker and type: bytes 0 to 7 are the head length, the
        /// encrypted head starts at 8, and the content follows it.
        /// </summary>
        private MemoryStream openStream;
        /// <summary>
        /// Holds the head bytes exactly as read from openStream, before decryption; it is replaced
        /// each time the head is loaded.
        /// </summary>
        private MemoryStream decryptionHeadStream;
        /// <summary>
        /// Cached 8-byte head length, filled from openStream on first read or replaced by the
        /// HeadInfo setter; Save and SaveAs refuse to run without it.
        /// </summary>
        private MemoryStream headLenStream;
        /// <summary>
        /// Cached plain head bytes, either decrypted or freshly serialized; Save and SaveAs encrypt
        /// exactly these bytes.
        /// </summary>
        private MemoryStream headStream;
        private MemoryStream contentStream;
        private IMaterialSource materialSource;
        private Encryption encryption;

        private string ID { get; }

        /// <summary>
        /// 检查文件的验证类
        /// </summary>
        public Validation Validation { get; set; }

        /// <summary>
        /// 打开文件路径
        /// </summary>
        private string path = "";

        /// <summary>
        /// A null encryption falls back to CustomEncryption.Instance, the same default GetHeadInfo
        /// uses, so both paths read packages written with the default.
        /// </summary>
        private VZMPKGFile(Encryption encryption)
        {
            try
            {
                ID = Guid.NewGuid().ToString();
                if (encryption == null)
                    encryption = CustomEncryption.Instance;
                this.encryption = encryption;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 填写一个流是否为VZMPKG文件
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static bool IsNortaRixTitleFile(Stream stream)
        {
            // Reads from the current position and leaves the stream three bytes further on; Open
            // relies on this to read the type field next. Length requires a seekable stream.
            if (stream.Length < 3)
                return false;
            var mark = new byte[NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length];
            stream.Read(mark, 0, mark.Length);
            return NORTARIX_TITLE_FILE_FORMAT_SUFFIX.SequenceEqual(mark);
        }

        /// <summary>
        /// 填写文件是否为VZMPKG文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsNortaRixTitleFile(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return IsNortaRixTitleFile(stream);
            }
        }

        /// <summary>
        /// 获取source文件类型
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static PKGSourceType GetType(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // Reads the marker plus four bytes and returns bytes 3 to 6 as the type. The
                // marker is not checked here, so any file yields whatever integer sits there.
                var mark = new byte[NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length + 4];
                stream.Read(mark, 0, mark.Length);
                return (PKGSourceType)BitConverter.ToInt32(mark, NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length);
            }
        }

        /// <summary>
        /// 是否有效
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool IsAlive(string filePath, Encryption encryption = null)
        {
            var head = GetHeadInfo(filePath, encryption);
            return GobalValidation?.IsAvailable(head) ?? false;
        }

        public static void IsAliveAndTrial(string filePath, Encryption encryption, out bool isAlive, out bool isTrial)
        {
            isAlive = false;
            isTrial = false;
            var head = GetHeadInfo(filePath, encryption);
            isAlive = GobalValidation?.IsAvailable(head) ?? false;
            // isTrial comes from the head alone, so it is set even when GobalValidation is null
            // and isAlive is false.
            isTrial = head.expireMode == ExpireMode.Trial;
        }

        /// <summary>
        /// 获取文件头信息
        /// </summary>
        /// <param name="filePath"></param>
        public static HeadInfo GetHeadInfo(string filePath, Encryption encryption)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                const int len = 4;
                // headLenIndex = 3 + 4 = 7, so the first read takes 15 bytes and the head length
                // is the 8 bytes at offsets 7 to 14. For a head length of 200, the encrypted head
                // then occupies file bytes 15 to 214.
                var headLenIndex = NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length + len;
                var headBuffLen = headLenIndex + 8;
                var headBuffinedStream = new byte[headBuffLen];
                fs.Read(headBuffinedStream, 0, headBuffinedStream.Length);

                var headLen = BitConverter.ToInt64(headBuffinedStream, headLenIndex);
                var headDataBuffer = new byte[headLen];
                fs.Read(headDataBuffer, 0, headDataBuffer.Length);

                // Only the head is read and decrypted; the content is never touched, unlike Open.
                encryption = encryption ?? CustomEncryption.Instance;
                var decryptionHeadStream = new MemoryStream(encryption.Decrypt(headDataBuffer), false);
                return decryptionHeadStream.ToHead();
            }
        }

        /// <summary>
        /// 修改文件头
        /// </summary>
        /// <param name="filePath"></param>        
        /// <param name="changeAction">修改回调</param>
        public static void ChangeHeadInfo(string filePath, Encryption encryption, Action<HeadInfo> changeAction)
        {
            HeadInfo head = null;
            Stream contentStream = new MemoryStream();
            // The whole package is read and its content is decrypted into memory. The reader is
            // disposed before the second Open, because FileMode.Create truncates the same file.
            using (var vzmpkg = Open(new FileStream(filePath, FileMode.Open, FileAccess.Read), FileMode.Open, FileAccess.Read, encryption))
            {
                head = vzmpkg.HeadInfo;
                vzmpkg.Content.CopyTo(contentStream);
            }
            // The callback edits the HeadInfo taken from the first open; with a null callback the
            // file is rewritten with its head unchanged.
            if (changeAction != null)
                changeAction.Invoke(head);
            // Opened write-only, so no openStream exists and the HeadInfo setter skips loading
            // content; SaveAs then writes the copied content. SaveAs uses ToArray, so the position
            // CopyTo left at the end does not matter.
            using (var vzmpkg = Open(new FileStream(filePath, FileMode.Create, FileAccess.Write), FileMode.Create, FileAccess.Write, encryption))
            {
                vzmpkg.HeadInfo = head;
                vzmpkg.SaveAs(contentStream as MemoryStream);
            }
        }

        public static VZMPKGFile Open(Stream stream, FileMode mode, FileAccess access)
        {
            return Open(stream, mode, access, null);
        }

        public static VZMPKGFile Open(Stream stream, FileMode mode, FileAccess access, Encryption encryption)
        {
            VZMPKGFile file = null;
            try
            {
                file = new VZMPKGFile(encryption) { Validation = GobalValidation };

                file.path = "";
                file.fileStream = stream;
                if ((access & FileAccess.Read) == FileAccess.Read)
                {
                    file.openStream = new MemoryStream();
                    if (!IsNortaRixTitleFile(file.fileStream))
                        throw new Exception("文件格式不正确");
                    // The four type bytes are read to move past them, so openStream begins at the
                    // head-length field; MaterialSourceFactory uses the type stored in the head.
                    var buf = new byte[4];
                    file.fileStream.Read(buf, 0, buf.Length);
                    var type = BitConverter.ToInt32(buf, 0);
                    // Buffers the rest of the stream in memory, so this object does not read the
                    // source stream again.
                    file.fileStream.CopyTo(file.openStream);
                    file.openStream.Position = 0;
                    // Creating the material source reads HeadInfo, which decrypts the head here;
                    // an unsupported type throws NotSupportedException at this point.
                    file.materialSource = MaterialSourceFactory.Create(file);
                }
                return file;
            }
            catch (Exception ex)
            {
                // On any failure the partly built file is disposed, which also closes the stream
                // passed in, and then the exception is rethrown.
                if (file != null)
                    file.Dispose();
                throw ex;
            }
        }

        public static VZMPKGFile Open(string path, FileMode mode, FileAccess access)
        {
            try
            {
                var stream = new FileStream(path, mode, access);
                var file = Open(stream, mode, access);
                file.path = path;
                return file;
            }
            catch
            {
                throw;
            }
        }

        #region 获取头部与内容信息

        private long HeadLength
        {
            get
            {
                // The getter needs openStream unless the setter has already run; on first use it
                // reads bytes 0 to 7 and caches them. Both sides use BitConverter, so the byte
                // order is the host's, the same as in Save.
                if (headLenStream == null)
                {
                    openStream.Position = 0;
                    var buf = new byte[8];
                    openStream.Read(buf, 0, buf.Length);
                    headLenStream = new MemoryStream(buf, false); ;
                }
                return BitConverter.ToInt64(headLenStream.ToArray(), 0);
            }
            set
            {
                // Stores a new length without touching openStream. The HeadInfo setter puts the
                // plain serialized length here, while Save writes the encrypted length separately.
                var length = value;
                if (headLenStream != null)
                    headLenStream.Close();
                var newBuf = BitConverter.GetBytes(length);
                headLenStream = new MemoryStream(newBuf, false); ;
            }
        }

        private MemoryStream DecyptionHeadStream
        {
            get
            {
                return decryptionHeadStream;
            }
        }

        public HeadInfo HeadInfo
        {
            get
            {
                // The first access reads HeadLength bytes from offset 8, decrypts them and caches
                // the plain bytes; later gets reuse that cache. Save writes these cached bytes
                // rather than a HeadInfo object, so edits to a returned HeadInfo are saved only
                // after it is assigned back through the setter.
                if (headStream == null)
                {
                    var len = HeadLength;
                    var buf = new byte[len];
                    openStream.Position = 8;
                    openStream.Read(buf, 0, (int)len);
                    if (decryptionHeadStream != null)
                        decryptionHeadStream.Dispose();
                    decryptionHeadStream = new MemoryStream(buf);
                    var decryptBuf = encryption.Decrypt(buf);
                    headStream = new MemoryStream(decryptBuf, false);
                }
                return headStream.ToHead();
            }
            set
            {
                var buf = value.ToBytes();
                if (headStream != null)
                    headStream.Close();
                // Content is loaded before HeadLength changes, because the content offset is
                // computed from HeadLength, which until now holds the length read from the file.
                // After the next line, the plain length would give a wrong offset.
                if (openStream != null)
                    Content.Position = 0;
                HeadLength = buf.Length;
                headStream = new MemoryStream(buf,false);
            }
        }
        public Stream Content
        {
            get
            {
                if (contentStream == null)
                {
                    // Content runs from offset HeadLength + 8 to the end of openStream and is
                    // decrypted as one block. For example, with openStream 1000 bytes long and a
                    // head length of 200, 792 bytes are read from offset 208.
                    var headLen = HeadLength;
                    var buf = new byte[openStream.Length - headLen - 8];
                    openStream.Position = headLen + 8;
                    openStream.Read(buf, 0, buf.Length);
                    var decryptBuf = encryption.Decrypt(buf);
                    contentStream = new MemoryStream(decryptBuf, false);
                }
                // Every get rewinds the one shared stream, so a position from an earlier get does
                // not survive.
                contentStream.Position = 0;
                return contentStream;
            }
            private set
            {
                // Copies the value into a fresh MemoryStream and then closes the value, so the
                // caller gives up the stream it passes. The value must be seekable, since its
                // position is reset to 0.
                if (contentStream != null)
                    contentStream.Close();
                contentStream = new MemoryStream();
                value.Position = 0;
                value.CopyTo(contentStream);
                contentStream.Position = 0;
                if (value != null)
                    value.Close();
            }
        }

        #endregion

        public void SetContentFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");
            // Reading HeadInfo here needs a file opened for read or a head already assigned, since
            // a write-only file has nothing to decrypt.
            if (this.HeadInfo == null)
                throw new Exception("headinfo is null");
            try
            {
                if (materialSource == null)
                {
                    materialSource = MaterialSourceFactory.Create(this);
                }
                this.Content = materialSource.Package(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void SetContentFromUriList(List<string> uriList)
        {
            if (uriList == null || uriList.Count == 0)
                throw new ArgumentNullException("uriList is null or count=0");
            if (this.HeadInfo == null)
                throw new Exception("headinfo is null");
            if (materialSource == null)
            {
                materialSource = MaterialSourceFactory.Create(this);
            }
            this.Content = materialSource.Package(uriList);
        }
        public byte[] Thumbnail
        {
            get
            {
                try
                {
                    // Returns null while no material source exists, as on a write-only file before
                    // content is set.
                    return materialSource?.ReadThumbnal();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Uses the same layout as Save, but writes the given stream as content instead of this
        /// file's own; ChangeHeadInfo uses this to write content it copied out earlier.
        /// </summary>
        public void SaveAs(MemoryStream contentStream)
        {
            try
            {
                if (!fileStream.CanWrite)
                    throw new Exception("file stream can't write");
                if (this.headStream == null)
                    throw new ArgumentNullException("head stream is null");
                if (this.headLenStream == null)
                    throw new ArgumentNullException("head length stream is null");
                if (contentStream == null)
                    throw new ArgumentNullException("content stream is null");

                // A file that was opened with read access is rewritten from the start and
                // truncated first, so no bytes of a longer earlier version remain.
                if (openStream != null && fileStream.CanSeek)
                {
                    fileStream.Position = 0;
                    fileStream.SetLength(0);
                }
                //文件对象头部字符串
                fileStream.Write(NORTARIX_TITLE_FILE_FORMAT_SUFFIX, 0, NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length);
                // The source type is written as 4 bytes and the head length as 8, matching the
                // offsets GetHeadInfo and Open read back.
                byte[] contentLenData = BitConverter.GetBytes((int)this.HeadInfo.type);
                fileStream.Write(contentLenData, 0, contentLenData.Length);
                //文件头加密之后，长度会增加
                var encryptionHeadBytes = this.encryption.Encrypt(headStream.ToArray());//采用自定义算法对文件头数据流加密
                var headLen = BitConverter.GetBytes((long)encryptionHeadBytes.Length);//数据转换成长度8的字节序列
                fileStream.Write(headLen, 0, headLen.Length);//data length

                fileStream.Write(encryptionHeadBytes, 0, encryptionHeadBytes.Length);//file head content
                var encryptionContentBytes = this.encryption.Encrypt(contentStream.ToArray());
                fileStream.Write(encryptionContentBytes, 0, encryptionContentBytes.Length);//file cotent
            }
            catch (Exception ex)
            {
                // Any failure disposes this object and its underlying stream, so it cannot be used
                // again after a failed save.
                this.Dispose();
                throw ex;
            }
        }

        public void Save()
        {
            try
            {
                if (!fileStream.CanWrite)
                    throw new Exception("file stream can't write");
                if (this.headStream == null)
                    throw new ArgumentNullException("head stream is null");
                if (this.headLenStream == null)
                    throw new ArgumentNullException("head length stream is null");
                // This check also makes the Content getter load and decrypt content from
                // openStream if needed, so contentStream is filled before it is written below.
                if (this.Content == null)
                    throw new ArgumentNullException("content stream is null");

                if (openStream != null && fileStream.CanSeek)
                {
                    fileStream.Position = 0;
                    fileStream.SetLength(0);
                }
                //文件对象头部字符串
                fileStream.Write(NORTARIX_TITLE_FILE_FORMAT_SUFFIX, 0, NORTARIX_TITLE_FILE_FORMAT_SUFFIX.Length);
                byte[] contentLenData = BitConverter.GetBytes((int)this.HeadInfo.type);
                fileStream.Write(contentLenData, 0, contentLenData.Length);
                //文件头加密之后，长度会增加
                var encryptionHeadBytes = this.encryption.Encrypt(headStream.ToArray());//采用自定义算法对文件头数据流加密
                var headLen = BitConverter.GetBytes((long)encryptionHeadBytes.Length);//数据转换成长度8的字节序列
                fileStream.Write(headLen, 0, headLen.Length);//data length

                fileStream.Write(encryptionHeadBytes, 0, encryptionHeadBytes.Length);//file head content
                var encryptionContentBytes = this.encryption.Encrypt(contentStream.ToArray());
                fileStream.Write(encryptionContentBytes, 0, encryptionContentBytes.Length);//file cotent
            }
            catch (Exception ex)
            {
                this.Dispose();
                throw ex;
            }
        }

        public bool Visible
        {
            get
            {
                if (this.Validation == null)
                    throw new Exception("The Validation is null");
                return this.Validation.IsVisible(this);
            }
        }

        public bool Available
        {
            get
            {
                if (this.Validation == null)
                    return true;
                return this.Validation.IsAvailable(this);
            }
        }

        public Dictionary<string, Stream> GetOriginTitle(bool checkAvailable = true)
        {
            if (checkAvailable && this.Validation == null)
                throw new Exception("The Validation is null");
            if (this.HeadInfo == null)
                throw new ArgumentNullException("HeadInfo");
            if (this.Content == null)
                throw new ArgumentNullException("content stream is null");
            // Use runs only after the availability check passes and before the originals are
            // extracted; with checkAvailable false, neither the check nor Use runs.
            if (checkAvailable)
            {
                bool available = false;
                try
                {
                    available = this.Available;
                }
                catch
                {
                    throw;
                }
                if (!available)
                    throw new Exception("The material is not available");
                this.Validation.Use(this);
            }
            // Open sets materialSource for readable files. The returned streams go to the caller,
            // and GetOriginTitleToTemp closes each one after copying it.
            return materialSource.SaveOriginFile();
        }

        /// <summary>
        /// 提取后存储在临时文件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="checkAvailable"></param>
        /// <returns></returns>
        public string GetOriginTitleToTemp(string folder, bool checkAvailable = true)
        {
            if (this.HeadInfo == null)
                throw new ArgumentNullException("head is null");
            var baseFolder = folder;
            // Extraction goes into a subfolder named by the head's no. The check below rejects a
            // no such as '..\x', or a rooted path, that would land outside the given folder.
            folder = Path.Combine(folder,this.HeadInfo.no);
            if (!IsPathInFolder(baseFolder, folder))
                throw new Exception(string.Format("invalid package no: {0}", this.HeadInfo.no));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            if (materialSource == null)
            {
                materialSource = MaterialSourceFactory.Create(this);
            }
            var dict = this.GetOriginTitle(checkAvailable);
            var newFilePaths = new List<string>();
            string newFilePath = "";
            var count = dict.Count;
            foreach (var kv in dict)
            {
                // Leading slashes are trimmed so Path.Combine does not treat the entry name as
                // rooted and drop the folder. The result is still checked, because the name may
                // contain '..'.
                newFilePath = System.IO.Path.Combine(folder, kv.Key.TrimStart('\\', '/'));
                if (!IsPathInFolder(folder, newFilePath))
                    throw new Exception(string.Format("invalid entry name: {0}", kv.Key));
                using (var fileStream = new FileStream(newFilePath, FileMode.Create,FileAccess.Write))
                {
                    newFilePaths.Add(newFilePath);
                    kv.Value.CopyTo(fileStream);
                    kv.Value?.Close();
                }
            }
            // The material source picks the main file from the written paths. If it returns null,
            // the last path written is returned instead, which is an empty string when nothing was
            // extracted.
            var mainFile = materialSource.FilterMainFile(newFilePaths);
            if (mainFile != null)
                return mainFile;
            return newFilePath;
        }

        private static bool IsPathInFolder(string baseFolder, string path)
        {
            // Both paths are made absolute, with an empty value meaning the current folder.
            // Trailing separators are trimmed, so 'C:\out\' and 'C:\out' compare equal.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The path passes if it is the folder itself or lies below it, ignoring case. The
            // separator is appended before the prefix test, so with base 'C:\out' the path
            // 'C:\output\a' is rejected.
            return fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        #region 资源释放

        public void Dispose()
        {
            // Closes every stream this object holds, including the stream given to Open.
            if (fileStream != null)
                fileStream.Close();
            if (openStream != null)
                openStream.Close();
            if (decryptionHeadStream != null)
                decryptionHeadStream.Close();
            if (headLenStream != null)
                headLenStream.Close();
            if (headStream != null)
                headStream.Close();
            if (contentStream != null)
                contentStream.Close();
        }


        #endregion
    }
}
