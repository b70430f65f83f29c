using System;
using System.Runtime.InteropServices;

namespace D2DEngine
{
    /// <summary>
    /// winmm.dll: the system timer resolution.
    /// </summary>
    internal static class Winmm
    {
        private const uint TIMERR_NOCANDO = 97;

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint NativeTimeBeginPeriod(uint uPeriod);

        /// <summary>
        /// Where winmm.dll is missing (not Windows) the resolution cannot be changed and
        /// TIMERR_NOCANDO is returned.
        /// </summary>
        internal static uint timeBeginPeriod(uint uPeriod)
        {
            try
            {
                return NativeTimeBeginPeriod(uPeriod);
            }
            catch (DllNotFoundException)
            {
                return TIMERR_NOCANDO;
            }
        }
    }
}
