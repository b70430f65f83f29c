/*
 * Serves one mask file as an IMaterialSource. Packaging takes exactly one path, and SaveOriginFile
 * copies the stored content into memory under no + ext, which ReadThumbnal reuses as the
 * thumbnail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class MaskSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public MaskSource(VZMPKGFile nortarixTitleFile)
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
                throw new System.Exception("Mask只能提交一个文件");
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            // The mask's own bytes serve as its thumbnail. SaveOriginFile holds a single entry, so
            // First picks that copy, and a value that is not a MemoryStream yields an empty array.
            return (SaveOriginFile().First().Value as MemoryStream)?.ToArray() ?? new byte[0];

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
