/*
 * Declares the native callback signatures, the enums the decoder reports, and the struct it passes
 * for a new stream. The delegates use stdcall so their instances can be turned into native
 * function pointers. The caller must keep each delegate referenced for as long as native code may
 * call it, and MediaPlayer does this with fields.
 */
using System;
using System.Runtime.InteropServices;

namespace NortaRix.MediaPlayer
{
    #region Base Caller
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void VideoFrameCallback(IntPtr data, int length, int width, int height, int format, IntPtr arg);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void AudioFrameCallback(IntPtr data, int length, int sampleRate, int format, int channels, IntPtr arg);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void EventCallback(EventType eventType, int sourceId, int uid, IntPtr wParam, IntPtr lParam);
    #endregion

    #region Enums
    public enum MediaSourceState
    {
        /// <summary>
        /// These values are cast from an int read out of native memory, so their order and
        /// numbering must stay as they are.
        /// </summary>
        MediaStreamPlaying = 0,
        MediaStreamPaused,
        MediaStreamEOF,
        MediaStreamRestore,     //初始化过程(打开文件成功到初始化完成)
        MediaStreamBuffering,       //网络流缓冲中
        MediaStreamBufferEnd,       //网络流缓冲结束
        MediaStreamBufferStateChanged,  //网络流缓冲区大小变化
        MediaStreamReconfigure, // 重配参数

        BeautyFaceCount = 256,
    }

    public enum StreamInfoType
    {
        MediaFile = 0,              //文件源
        NetStream = 1,              //网络流
        Animation = 2,              //动画
        AudioDevice,                //音频设备
        VideoDevice,                //视频设备
        Colour,                     //颜色
        CaptureSource,              //采集源
        ImageFile,                   //图片
        NDI,                            //NDI网络视频
        DeckLink,
    }

    public enum EventType
    {
        Source_NewStream = 0,
        Source_StateChanged,
        Source_StreamError,
        Source_Progress,
    }
    #endregion

    #region Event Args
    /// <summary>
    /// Marshal.PtrToStructure reads the fields in declaration order. Either pointer is zero when
    /// that stream is absent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MediaStreamInfo
    {
        public long durationUs;
        public IntPtr audioInfo;
        public IntPtr videoInfo;
    }
    #endregion
}
