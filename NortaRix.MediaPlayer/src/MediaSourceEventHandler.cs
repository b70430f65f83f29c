/*
 * Observer contract that the dispatcher calls. Every call carries a source id, and MediaPlayer
 * ignores calls whose id is not its own SourceId.
 */
using System.Runtime.InteropServices;

namespace NortaRix.MediaPlayer
{
    public interface MediaSourceEventHandler
    {
        void OnNewStream(int id, StreamInfoType streamInfoType, MediaStreamInfoCS mediaStreamInfo);

        void OnProgress(int id, long durationUs, long currentPos);

        void OnStreamStateChanged(int id, MediaSourceState state, object extraData);

        void OnStreamError(int id, [MarshalAs(UnmanagedType.LPWStr)] string error);
    }
}
