/*
 * Title source for GT titles, whose content is a zip archive taken from a single URI through
 * StreamUtil and stored without further wrapping. The thumbnail is pulled out of that archive,
 * working on a private copy of Content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace TaldeFen
{
    /// <summary>
    /// GT字幕类,提供方法得到包装后的数据流
    /// </summary>
    internal class GTTitleSource : ITitleSource
    {
        NortaRixTitleFile nortarixTitleFile;

        public GTTitleSource(NortaRixTitleFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        /// <summary>
        /// 省略包装过程
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Stream Package(string path)
        {
            // A null or empty path throws before anything is read, and the stream returned by
            // StreamUtil.ReadFromUri becomes Content without wrapping.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path为nul或空");
            }
            return StreamUtil.ReadFromUri(path);
        }

        public Stream Package(List<string> uriList)
        {
            // A GT title is one archive, so zero or several URIs throw here rather than one being
            // picked.
            if (uriList.Count != 1)
            {
                throw new Exception("GT字幕只能提交一个文件");
            }
            return Package(uriList[0]);
        }

        /// <summary>
        /// 获取字幕图
        /// </summary>
        /// <returns></returns>
        public byte[] ReadThumbnal()
        {
            try
            {
                // Reads the /thumbnail.png entry from a copy of the archive held in Content.
                using (var stream = ZipUtil.ReadFromZip(SaveOriginTitle(), "/thumbnail.png"))
                {
                    var bytes = (stream as MemoryStream).ToArray();
                    stream.Close();
                    return bytes;
                }
            }
            catch (Exception er)
            {
                throw er;
            }
        }

        public Stream SaveOriginTitle()
        {
            var stream = new MemoryStream();
            nortarixTitleFile.Content.CopyTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
