using System;
using System.Runtime.InteropServices;

namespace NortaRix.Meter
{
    /// <summary>
    /// Marshalled by reference to native StartSensors in both libraries. As a C# struct it has
    /// sequential layout, so field order and types must stay as declared.
    /// </summary>
    public struct SensorsInitInfo
    {
        /// <summary>
        /// The three strings here go over as ANSI char*. The exported functions below take wide
        /// strings (LPWStr) instead.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string strStagingFilePath;

        [MarshalAs(UnmanagedType.LPStr)]
        public string strServerUrl;
        [MarshalAs(UnmanagedType.LPStr)]
        public string strDistinctId;

        /// <summary>
        /// Boolean options are plain ints with 1 for on and 0 for off, so they keep a fixed 4-byte
        /// size across the native boundary.
        /// </summary>
        public int bLoginId;
        public int iMaxStagingRecordSize;
        public int bFistInstall;
    }

    /// <summary>
    /// VZDirectorSdk.dll
    /// </summary>
    public static class SCSdk
    {
        /// <summary>
        /// Relative path, so the DLL is looked up under a "bin" subfolder.
        /// </summary>
        const string SDK_PATH = "bin\\VZDirectorSdk.dll";

        /// <summary>
        /// c/c++接口
        /// 启动神策sdk
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [DllImport(SDK_PATH)]
        public static extern bool StartSensors(ref SensorsInitInfo info);

        /// <summary>
        /// 注册全局关联属性
        /// </summary>
        /// <param name="publicName"></param>
        /// <param name="Properties"></param>
        /// <returns></returns>
        [DllImport(SDK_PATH)]
        public static extern bool RegisterSuperProperties([MarshalAs(UnmanagedType.LPWStr)] string publicName, [MarshalAs(UnmanagedType.LPWStr)] string Properties);

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="publicName"></param>
        /// <param name="Properties"></param>
        /// <returns></returns>
        [DllImport(SDK_PATH)]
        public static extern bool TrackSensorsMsg([MarshalAs(UnmanagedType.LPWStr)] string publicName, [MarshalAs(UnmanagedType.LPWStr)] string Properties);

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="loginId"></param>
        /// <returns></returns>
        [DllImport(SDK_PATH)]
        public static extern bool SensorsLogin([MarshalAs(UnmanagedType.LPWStr)] string loginId);
    }

    /// <summary>
    /// SensorsSDK.dll
    /// </summary>
    public static class SCSdk2
    {
        /// <summary>
        /// Separate library with its own native state. A session started here is not seen by SCSdk,
        /// and the reverse also holds.
        /// </summary>
        const string SDK_PATH = "bin\\SensorsSDK.dll";

        /// <summary>
        /// c/c++接口
        /// 创建属性对象
        /// </summary>
        [DllImport(SDK_PATH)]
        public static extern int CreateSensorsEvent();

        /// <summary>
        /// 设置 sting 属性
        /// </summary>
        /// <param name="key"></param>
        /// <param name="event"></param>
        /// <param name="proties"></param>
        [DllImport(SDK_PATH)]
        public static extern void setProtiesNodeString(int key, [MarshalAs(UnmanagedType.LPWStr)] string @event, [MarshalAs(UnmanagedType.LPWStr)] string proties);

        /// <summary>
        /// 设置 int 属性
        /// </summary>
        /// <param name="key"></param>
        /// <param name="event"></param>
        /// <param name="proties"></param>
        [DllImport(SDK_PATH)]
        public static extern void setProtiesNodeNumber(int key, [MarshalAs(UnmanagedType.LPWStr)] string @event, int proties);

        /// <summary>
        /// 设置 bool 属性
        /// </summary>
        /// <param name="key"></param>
        /// <param name="event"></param>
        /// <param name="proties"></param>
        [DllImport(SDK_PATH)]
        public static extern void setProtiesNodeBool(int key, [MarshalAs(UnmanagedType.LPWStr)] string @event, bool proties);

        /// <summary>
        /// 设置 DateTime 属性
        /// </summary>
        /// <param name="key"></param>
        /// <param name="event"></param>
        /// <param name="proties"></param>
        [DllImport(SDK_PATH)]
        public static extern void setProtiesNodeDateTime(int key, [MarshalAs(UnmanagedType.LPWStr)] string @event, [MarshalAs(UnmanagedType.LPWStr)] string proties);

        /// <summary>
        /// 销毁属性对象
        /// </summary>
        /// <param name="key"></param>
        [DllImport(SDK_PATH)]
        public static extern void DestoryEvent(int key);

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="event_name"></param>
        [DllImport(SDK_PATH)]
        public static extern void TrackSensorsEvent(int key, [MarshalAs(UnmanagedType.LPWStr)] string event_name);

        /// <summary>
        /// 启动神策 sdk
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        [DllImport(SDK_PATH)]
        public static extern bool StartSensors(ref SensorsInitInfo info);

        /// <summary>
        /// 注册全局属性
        /// </summary>
        /// <param name="key"></param>
        [DllImport(SDK_PATH)]
        public static extern void RegisterSuperProperties(int key);

        /// <summary>
        /// 清除所有全局属性
        /// </summary>
        [DllImport(SDK_PATH)]
        public static extern void ClearSuperProperties();

        /// <summary>
        /// 设置登录
        /// </summary>
        /// <param name="login_id"></param>
        [DllImport(SDK_PATH)]
        public static extern void SensorsLogin([MarshalAs(UnmanagedType.LPWStr)] string login_id);

        /// <summary>
        /// 开启log
        /// </summary>
        /// <param name="enable"></param>
        [DllImport(SDK_PATH)]
        public static extern void EnableLog(bool enable);

        /// <summary>
        /// 关闭
        /// </summary>
        [DllImport(SDK_PATH)]
        public static extern void Shutdown();
    }
}
