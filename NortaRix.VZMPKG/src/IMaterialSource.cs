/*
 * Per-type handler VZMPKGFile uses to package source files into content, extract originals and the
 * thumbnail, and pick the main extracted file.
 */
using System.Collections.Generic;

namespace NortaRix.VZMPKG
{
    public interface IMaterialSource
    {
        Dictionary<string, System.IO.Stream> SaveOriginFile();
        byte[] ReadThumbnal();
        System.IO.Stream Package(string path);
        System.IO.Stream Package(List<string> uriList);
        string FilterMainFile(List<string> urlList);
    }
}
