/*
 * Process-wide singleton that turns native events into work queued on the base dispatcher for its
 * registered MediaSourceEventHandler observers. Each On method captures its arguments in a closure
 * handed to AddTask, and that closure calls the matching handler method. Every registered player
 * receives every source's events and filters them by id. LogAction is a single shared slot that
 * each MediaPlayer constructor replaces.
 */
using VZUtils;

namespace NortaRix.MediaPlayer
{
    public sealed class MediaEventDispatcher : BaseDispatcher<MediaSourceEventHandler>
    {
        static MediaEventDispatcher()
        {
            Instance = new MediaEventDispatcher();
        }

        private MediaEventDispatcher() : base(1, true, false)
        {
        }

        public static MediaEventDispatcher Instance { get; private set; }

        public System.Action<string> LogAction { get; set; }

        public void OnNewStream(int id, StreamInfoType streamInfoType, System.IntPtr streamInfo)
        {
            // The native struct is copied into managed objects here, before queuing, so handlers
            // receive managed data and never the raw pointer.
            MediaStreamInfoCS mediaInfo = new MediaStreamInfoCS(streamInfo);
            LogAction?.Invoke($"OnNewStream pid:{id},mediaInfo:{mediaInfo.durationUs}");
            AddTask((handler) => { handler.OnNewStream(id, streamInfoType, mediaInfo); });
        }

        public void OnProgress(int id, long durationUs, long currentPos)
        {
            AddTask((handler) => { handler.OnProgress(id, durationUs, currentPos); });
        }

        public void OnStreamError(int id, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string error)
        {
            LogAction?.Invoke($"OnStreamError pid:{id},state:{error}");
            AddTask((handler) => { handler.OnStreamError(id, error); });
        }

        public void OnStreamStateChanged(int id, MediaSourceState state, object extraData)
        {
            LogAction?.Invoke($"OnStreamStateChanged pid:{id},state:{state}");
            AddTask((handler) => { handler.OnStreamStateChanged(id, state, extraData); });
        }
    }
}
