using System;
using System.Drawing;

namespace NortaRix.ThirdStreamPlugin2.Interface;

public interface IPluginLayout : IAgentHolder
{
    /// <summary>
    /// Hosts should re-read WantedSize when this fires.
    /// </summary>
    event EventHandler OnLayoutSizeChanged;

    /// <summary>
    /// 窗口句柄
    /// </summary>
    nint Handle { get; }
    /// <summary>
    /// 期望尺寸
    /// </summary>
    Size WantedSize { get; }

    /// <summary>
    /// Returns the edited config; InitData takes the same object back to fill the controls.
    /// </summary>
    object? GetData();
    void InitData(object? data);

    /// <summary>
    /// 设置是否启用UI控件编辑与否。 启用时，可以编辑控件，以改变推流配置。否则，配置只用作显示
    /// </summary>
    void SetEnableUI(bool enable);
    /// <summary>
    /// 是否显示企业版的部分UI
    /// </summary>
    void ShowEnterpriseUI(bool show);
    /// <summary>
    /// 创建自身， 下午已配置时 创建窗口
    /// </summary>
    void CreateSelf();
    /// <summary>
    /// 检查是否拥有使用权限
    /// </summary>
    /// <returns>返回True表示可以使用，否则不应该使用</returns>
    bool IsCanUse();

    /// <summary>
    /// 设置AE占用UI的位置
    /// </summary>
    void SetUIPos(Rectangle labelRect, Rectangle inputRect);
}
