/*
 * What a video shows after playback ends: its first frame, its last frame, or nothing because it
 * is hidden, with explicit values 0 to 2.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum VideoPlayCompletedType
    {
        [Description("停留在第一帧")]
        FirstFrame = 0,
        [Description("停留在最后一帧")]
        LastFrame = 1,
        [Description("播放结束后隐藏")]
        Hidden =2
    }
}
