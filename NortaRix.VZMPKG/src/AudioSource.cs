/*
 * Serves one audio file as an IMaterialSource. Packaging returns the stream read from its single
 * path, SaveOriginFile copies the stored content into memory, and the thumbnail is always an empty
 * array.
 */
using System.Collections.Generic;
using System.IO;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class AudioSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public AudioSource(VZMPKGFile nortarixTitleFile)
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
                throw new System.Exception("音频只能提交一个文件");
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {        

            return new byte[0];
        }

        public Dictionary<string, Stream> SaveOriginFile()
        {
            MemoryStream stream = new MemoryStream();
            nortarixTitleFile.Content.CopyTo(stream);

            // CopyTo leaves the copy positioned at its end, so it is rewound for the caller to
            // read from the start. With no "A12" and ext ".mp3", the single key is "A12.mp3".
            stream.Position = 0;
            return new Dictionary<string, Stream>() { {nortarixTitleFile.HeadInfo.no+nortarixTitleFile.HeadInfo.ext, stream} };
        }

    }
}
