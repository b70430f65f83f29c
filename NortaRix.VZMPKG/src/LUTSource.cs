/*
 * Serves one LUT file as an IMaterialSource. Packaging takes exactly one path, SaveOriginFile
 * copies the content into memory under no + ext, and ReadThumbnal picks its result from the
 * extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class LUTSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public LUTSource(VZMPKGFile nortarixTitleFile)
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
                throw new System.Exception("LUT只能提交一个文件");
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            // A .cube file (in any case) gives no thumbnail, so an empty array is returned. For
            // any other extension the whole stored file is returned as the thumbnail bytes, or an
            // empty array if the copy is not a MemoryStream.
            if (nortarixTitleFile.HeadInfo.ext.ToLower() == ".cube")
            {

                return new byte[0];
            }
            else
            {
                return (SaveOriginFile().First().Value as MemoryStream)?.ToArray() ?? new byte[0];
            }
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
