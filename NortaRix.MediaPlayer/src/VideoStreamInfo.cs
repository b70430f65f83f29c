/*
 * Player state and seek-target enums, plus the video stream description that MediaStreamInfoCS
 * copies from native memory. MediaPlayer raises the Play, Pause and Stop states and seeks for
 * Start and End.
 */
namespace NortaRix.MediaPlayer
{
    public enum MediaPlayState
    {
        Manual,
        Play,
        Close,
        Pause,
        Stop,
    }

    public enum MediaPlaySeekType
    {
        None = 0,
        Start = 1,
        End = 2,
    }

    public struct VideoStreamInfo
    {
        public string codec;
        public string colorPrimaries;
        public string colorTrc;
        public string colorSpace;
        public string orientation;
        public string chromaLocation;
        public int width;
        public int height;
        public int cacheWidth;
        public int cacheHeight;
        public float fps;
    }
}
