/*
 * Serves one courseware file as an IMaterialSource. Packaging takes exactly one path and returns
 * what ReadFromUri reads from it, and SaveOriginFile copies the stored content into a rewound
 * memory stream keyed by no + ext. No thumbnail or main file is produced.
 */
using System;
using System.Collections.Generic;
using System.IO;

using VZUtils;

namespace NortaRix.VZMPKG
{
    public class PPTSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public PPTSource(VZMPKGFile nortarixTitleFile)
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
            // An empty list, or a list with more than one path, throws before anything is read.
            if (uriList.Count != 1) throw new Exception("课件只能提交一个文件");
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

            stream.Position = 0;
            return new Dictionary<string, Stream>() { { nortarixTitleFile.HeadInfo.no + nortarixTitleFile.HeadInfo.ext, stream } };

        }
    }
}
