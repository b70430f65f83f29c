/*
 * Wraps a single-file package entry as an IMaterialSource. Package returns the stream read from
 * one path, and SaveOriginFile copies the entry's content out under the name no + ext. No
 * thumbnail or main file is produced.
 */
using System;
using System.Collections.Generic;
using System.IO;

using VZUtils;


namespace NortaRix.VZMPKG
{
    public class AESource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public AESource(VZMPKGFile nortarixTitleFile)
        {
            this.nortarixTitleFile = nortarixTitleFile;
        }

        public string FilterMainFile(List<string> urlList)
        {
            return null;
        }

        public Stream Package(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path为nul或空");

            return path.ReadFromUri();
        }

        public Stream Package(List<string> uriList)
        {
            // Exactly one path is accepted. An empty list, or a list with two or more entries,
            // throws before anything is read.
            if (uriList.Count != 1) throw new Exception("AE只能提交一个文件");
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
