/*
 * Serves one video file as an IMaterialSource. Packaging accepts exactly one path, FilterMainFile
 * returns null, and ReadThumbnal always returns an empty array.
 */
using System.Collections.Generic;
using System.IO;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class VideoSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public VideoSource(VZMPKGFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        public string FilterMainFile(List<string> urlList)
        {
            return null;
        }

        public Stream Package(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new System.ArgumentNullException("path为nul或空");

            return path.ReadFromUri();
        }

        public Stream Package(List<string> uriList)
        {
            if (uriList.Count != 1)
                throw new System.Exception("视频只能提交一个文件");
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            return new byte[0];
        }

        public Dictionary<string, Stream> SaveOriginFile()
        {
            MemoryStream stream = new MemoryStream();
            // CopyTo reads Content from its current position to its end into a fresh MemoryStream,
            // which is rewound and stored under no + ext. For example, "V3" and ".mp4" give
            // "V3.mp4".
            nortarixTitleFile.Content.CopyTo(stream);

            stream.Position = 0;
            return new Dictionary<string, Stream>() { { nortarixTitleFile.HeadInfo.no + nortarixTitleFile.HeadInfo.ext, stream } };

        }
    }
}
