/*
 * Managed copy of the native stream description. The pointer constructor reads the MediaStreamInfo
 * struct, then follows each non-zero sub-pointer to copy the audio or video struct. When a pointer
 * is zero, the matching nullable stays empty. hasAudio is true exactly when an audio copy exists,
 * and MediaPlayer treats a non-null video copy as having video.
 */
namespace NortaRix.MediaPlayer
{
    public class MediaStreamInfoCS
    {
        private System.IntPtr aptr;
        private System.IntPtr vptr;
        public long durationUs { get; private set; }
        public VideoStreamInfo? videoStreamInfo { get; private set; }
        public AudioStreamInfo? audioStreamInfo { get; private set; }
        public bool hasAudio => audioStreamInfo.HasValue;

        /// <summary>
        /// Leaves duration at 0 and both stream infos null, so hasAudio is false.
        /// </summary>
        public MediaStreamInfoCS()
        {
        }

        public MediaStreamInfoCS(System.IntPtr streamInfo)
        {
            MediaStreamInfo mediaInfo = System.Runtime.InteropServices.Marshal.PtrToStructure<MediaStreamInfo>(streamInfo);
            durationUs = mediaInfo.durationUs;

            if (mediaInfo.videoInfo != System.IntPtr.Zero)
            {
                this.videoStreamInfo = System.Runtime.InteropServices.Marshal.PtrToStructure<VideoStreamInfo>(mediaInfo.videoInfo);
            }
            else
            {
                this.videoStreamInfo = null;
            }

            if (mediaInfo.audioInfo != System.IntPtr.Zero)
            {
                this.audioStreamInfo = System.Runtime.InteropServices.Marshal.PtrToStructure<AudioStreamInfo>(mediaInfo.audioInfo);
            }
            else
            {
                this.audioStreamInfo = null;
            }
        }

        public void Destory()
        {
            if (aptr != System.IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(aptr);
            if (vptr != System.IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(vptr);
        }
    }
}
