/*
 * Pull-side layout that extends IPluginLayout with a read-only source URI.
 */
namespace NortaRix.ThirdStreamPlugin2.Interface;

public interface IPullPluginLayout : IPluginLayout
{
    /// <summary>
    /// 拉流地址（包含AppName)
    /// </summary>
    string SrcUri { get; }
}
