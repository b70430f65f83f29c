/*
 * Thread-safe counter for source ids; because of Interlocked, the first call returns 1.
 */
using System.Threading;

namespace NortaRix.MediaPlayer
{
    public static class IDCreator
    {
        private static int id;

        public static int GetID()
        {
            return Interlocked.Increment(ref id);
        }
    }
}
