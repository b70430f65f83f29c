/*
 * Exposes the vertex and pixel shader HLSL source as raw bytes. Each source is read from an
 * embedded manifest resource named "D2DEngine.Shaders." plus its file name.
 */
using System.IO;

namespace D2DEngine.Properties
{
    /// <summary>
    /// The shader sources the compose pass compiles (HLSL, embedded from src/Shaders).
    /// </summary>
    internal static class Resources
    {
        internal static byte[] texturevs
        {
            // Each get reads the resource again and returns a new array.
            get { return Read("texturevs.hlsl"); }
        }

        internal static byte[] textureps
        {
            get { return Read("textureps.hlsl"); }
        }

        private static byte[] Read(string name)
        {
            using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("D2DEngine.Shaders." + name))
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
