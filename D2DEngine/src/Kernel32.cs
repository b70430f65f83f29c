using System;

namespace D2DEngine
{
    /// <summary>
    /// kernel32's CopyMemory, done as a managed copy so it works on every platform.
    /// </summary>
    internal static class Kernel32
    {
        internal static unsafe void CopyMemory(IntPtr dest, IntPtr src, uint count)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), count, count);
        }
    }
}
