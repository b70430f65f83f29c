/*
 * Serves one image file as an IMaterialSource. SaveOriginFile copies the stored content into
 * memory under the name no + ext, and ReadThumbnal builds on that copy. A .gtzip package is opened
 * as a zip for its thumbnail entry; any other image is its own thumbnail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VZUtils;

namespace NortaRix.VZMPKG
{
    public class ImageSource : IMaterialSource
    {
        VZMPKGFile nortarixTitleFile;
        public ImageSource(VZMPKGFile nortarixTitleFile)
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
                throw new System.Exception("图片只能提交一个文件");
            return Package(uriList[0]);
        }

        public byte[] ReadThumbnal()
        {
            // The extension check ignores case, so ".GTZIP" takes this branch too. In that case
            // "thumbnail.png" is read from inside the archive.
            if (nortarixTitleFile.HeadInfo.ext.ToLower() == ".gtzip")
            {
                try
                {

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
            else
            {
                // For a plain image the full file bytes are returned. The null-conditional falls
                // back to an empty array if the stored stream is not a MemoryStream.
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
