/*
 * Title source for VirtualSet titles, stored without packaging: the file's bytes become Content
 * and come back unchanged on extraction, with no thumbnail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VZUtils;

namespace TaldeFen
{
    /// <summary>
    /// 虚拟幕布字幕类,提供方法得到包装后的数据流
    /// </summary>
    public class VirtualSetSource : ITitleSource
    {
        public NortaRixTitleFile NortaRixTitleFile { get; private set; }


        public VirtualSetSource(NortaRixTitleFile file)
        {
            NortaRixTitleFile = file;
        }

        /// <summary>
        /// 省略包装过程
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Stream Package(string path)
        {
            return new MemoryStream(File.ReadAllBytes(path)) { Position = 0 };
        }

        public Stream Package(List<string> uriList)
        {
            // Only the first URI is packaged, and an empty list throws from the indexer.
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            return new byte[0];
        }

        public Stream SaveOriginTitle()
        {
            // Copies Content, so the caller owns an independent stream and the cached content
            // stays untouched.
            var stream = new MemoryStream();
            NortaRixTitleFile.Content.CopyTo(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
