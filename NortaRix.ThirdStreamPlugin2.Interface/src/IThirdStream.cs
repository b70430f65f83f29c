namespace NortaRix.ThirdStreamPlugin2.Interface;

/// <summary>
/// Pull members may be null when a platform only supports pushing; the push layout is always
/// present.
/// </summary>
public interface IThirdStream: IAgentHolder
{
    /// <summary>
    /// 拉流的UI
    /// </summary>
    IPullPluginLayout? CreatePullLayout { get; }
    /// <summary>
    /// 推流的UI
    /// </summary>
    IPushPluginLayout CreatePushLayout { get; }
    /// <summary>
    /// 推流的逻辑代码
    /// </summary>
    IPushPlugin? Pusher { get; }
    /// <summary>
    /// 拉流的逻辑代码
    /// </summary>
    IPullPlugin? Puller { get; }

    /// <summary>
    /// 是否显示推流地址
    /// </summary>
    bool DisplayUrl { get; }
}
