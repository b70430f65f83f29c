/*
 * Serves a GT subtitle package, stored as one zip file, as an IMaterialSource. Packaging takes
 * exactly one path, and SaveOriginFile copies the stored content into a memory stream keyed by no
 * + ext. ReadThumbnal opens that copy as a zip to pull out its thumbnail image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    internal class GTTitleSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;

        public GTTitleSource(VZMPKGFile nortarixTitleFile)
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
                throw new System.Exception("GT字幕只能提交一个文件");

            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            try
            {

                // The thumbnail is the /thumbnail.png entry inside the copied package. ToArray is
                // reached through a cast to MemoryStream, so the entry stream returned by
                // ReadFromZip must be one.
                var stream = SaveOriginFile().First().Value.ReadFromZip("/thumbnail.png");
                using (stream)
                {
                    var result = (stream as MemoryStream).ToArray();

                    stream.Close();

                    return result;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public Dictionary<string, Stream> SaveOriginFile()
        {

            var memoryStream = new MemoryStream();

            nortarixTitleFile.Content.CopyTo(memoryStream);

            // Rewound so that ReadThumbnal and other readers start at the beginning of the zip
            // data.
            memoryStream.Position = 0;

            return new Dictionary<string, Stream>() { { nortarixTitleFile.HeadInfo.no + nortarixTitleFile.HeadInfo.ext, memoryStream } };

        }
    }
}
