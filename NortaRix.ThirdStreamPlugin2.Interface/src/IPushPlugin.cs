using System.Threading.Tasks;

namespace NortaRix.ThirdStreamPlugin2.Interface;

/// <summary>
/// Each setting slot is addressed by index; the same index ties load, save, push and heartbeat
/// together.
/// </summary>
public interface IPushPlugin: IAgentHolder
{
    /// <summary>
    /// 加载设置
    /// </summary>
    /// <param name="index">索引</param>
    object? LoadSetting(int index);
    /// <summary>
    /// 删除设置
    /// </summary>
    /// <param name="index">索引</param>
    bool DelSetting(int index);
    /// <summary>
    /// 保存设置
    /// </summary>
    /// <param name="config">配置</param>
    /// <param name="index">索引</param>
    bool SaveSetting(object config, int index);
    /// <summary>
    /// 开始推流
    /// </summary>
    /// <param name="setting">配置</param>
    /// <param name="index">索引</param>
    /// <param name="url">每个配置对应的URL。</param>
    bool StartPush(object setting, int index, out string url);
    /// <summary>
    /// 停止推流
    /// </summary>
    /// <param name="setting">配置</param>
    /// <param name="index">索引</param>
    bool StopPush(object setting, int index);

    /// <summary>
    /// 开始推流
    /// </summary>
    /// <param name="setting">配置</param>
    /// <param name="index">索引</param>
    Task<(bool success, string url)> StartPushAsync(object setting, int index);
    /// <summary>
    /// 停止推流
    /// </summary>
    /// <param name="setting">配置</param>
    /// <param name="index">索引</param>
    Task<bool> StopPushAsync(object setting, int index);
    /// <summary>
    /// Called periodically for a running push at the given index.
    /// </summary>
    void HeartBeat(int index);
}
