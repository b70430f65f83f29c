/*
 * P/Invoke bindings to the native decoder library at the relative path bin\MEDIADECODE.dll. Every
 * per-source call takes the integer pid that MediaPlayer uses as SourceId. Some entry points are
 * imported under private or _x64 names and reached through static wrappers that write a Trace line
 * before calling through; the rest are called directly without logging. Strings are passed as
 * UTF-16 via LPWStr, and bool parameters use the default four-byte Win32 BOOL marshaling.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NortaRix.MediaPlayer
{
    public class VideoSDKAPI
    {
        const string SDK_PATH = "bin\\MEDIADECODE.dll";

        [DllImport(SDK_PATH, EntryPoint = "Init")]
        public static extern void Init();

        [DllImport(SDK_PATH, EntryPoint = "SetEventCallback")]
        public static extern void SetEventCallback(EventCallback callback, IntPtr userPtr);

        [DllImport(SDK_PATH, EntryPoint = "Cleanup")]
        public static extern void Cleanup();

        [DllImport(SDK_PATH, EntryPoint = "AddDataSource")]
        public static extern bool AddDataSource_x64(int pid, int type, [MarshalAs(UnmanagedType.LPWStr)] string setting);

        /// <summary>
        /// The caller must keep both delegates referenced for as long as the source can call them.
        /// </summary>
        [DllImport(SDK_PATH, EntryPoint = "SetFrameCallback")]
        public static extern void SetFrameCallback(int pid, VideoFrameCallback callback, IntPtr vUserData, AudioFrameCallback callback2, IntPtr aUserData);

        [DllImport(SDK_PATH, EntryPoint = "RemoveDataSource")]
        public static extern void RemoveDataSource(int pid);

        /// <summary>
        /// MediaPlayer passes 1 here and starts playback later through Resume.
        /// </summary>
        [DllImport(SDK_PATH, EntryPoint = "StartDataSource")]
        public static extern void StartDataSource_x64(int pid, int pauseWhenReady);

        [DllImport(SDK_PATH, EntryPoint = "Resume")]
        static extern void Resume_x64(int pid);

        [DllImport(SDK_PATH, EntryPoint = "Reset")]
        static extern void Reset_x64(int pid);

        [DllImport(SDK_PATH, EntryPoint = "Pause")]
        static extern void Pause_x64(int pid);

        [DllImport(SDK_PATH, EntryPoint = "EnableAuidoRender")]
        public static extern void EnableAuidoRender(int pid, bool enanle);

        /// <summary>
        /// MediaPlayer sends Volume × 100, truncated, or 0 when muted.
        /// </summary>
        [DllImport(SDK_PATH, EntryPoint = "SetVolume")]
        public static extern void SetVolume(int pid, int volume);

        [DllImport(SDK_PATH, EntryPoint = "Mutex")]
        public static extern void Mutex(int pid, bool enable);

        [DllImport(SDK_PATH, EntryPoint = "EnableLoop")]
        public static extern void EnableLoop(int pid, bool enable);

        [DllImport(SDK_PATH, EntryPoint = "Seek")]
        static extern void Seek_x64(int pid, long seekTo);

        /// <summary>
        /// Writes through System.Diagnostics.Trace, so the output goes to whatever trace listeners
        /// are configured.
        /// </summary>
        private static void Log(string msg)
        {
            Trace.WriteLine(msg);
        }

        /// <summary>
        /// Logs the full setting string, including the source path, before calling the import.
        /// </summary>
        public static bool AddDataSource(int pid, int type, [MarshalAs(UnmanagedType.LPWStr)] string setting)
        {
            Log($"VideoSDKAPI StartDataSource pid:{pid},type:{type},setting:{setting}");
            return VideoSDKAPI.AddDataSource_x64(pid, type, setting);
        }

        public static void StartDataSource(int pid, int pauseWhenReady)
        {
            Log($"VideoSDKAPI StartDataSource pid:{pid},pauseWhenReady:{pauseWhenReady}");
            VideoSDKAPI.StartDataSource_x64(pid, pauseWhenReady);
        }

        public static void Resume(int pid)
        {
            Log($"VideoSDKAPI Resume pid:{pid}");
            VideoSDKAPI.Resume_x64(pid);
        }

        public static void Reset(int pid)
        {
            Log($"VideoSDKAPI Reset pid:{pid}");
            VideoSDKAPI.Reset_x64(pid);
        }

        public static void Pause(int pid)
        {
            Log($"VideoSDKAPI Pause pid:{pid}");
            VideoSDKAPI.Pause_x64(pid);
        }

        /// <summary>
        /// MediaPlayer computes seekTo from the stream's durationUs: 0 for the start and 97% of it
        /// for the end.
        /// </summary>
        public static void Seek(int pid, long seekTo)
        {
            Log($"VideoSDKAPI Seek pid:{pid},seekTo:{seekTo}");
            VideoSDKAPI.Seek_x64(pid, seekTo);
        }
    }
}
