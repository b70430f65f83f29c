using System.Runtime.InteropServices;

namespace D2DEngine
{
    /// <summary>
    /// winmm.dll: the system timer resolution.
    /// </summary>
    internal static class Winmm
    {
        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint uPeriod);
    }
}
