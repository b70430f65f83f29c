using System.Collections.Generic;

namespace NortaRix.ThirdStreamPlugin2.Interface
{
    /// <summary>
    /// 第三方流用到的接口
    /// </summary>
    public interface IThirdStreamService
    {
        /// <summary>
        /// 获取配置文件夹路径
        /// </summary>
        string GetConfigDataFolder();
        /// <summary>
        /// 是否拥有企业版
        /// </summary>
        bool HasEnteriprise();
        /// <summary>
        /// 获取功能版版本号
        /// </summary>
        int GetFeatureVersion();
        /// <summary>
        /// 获取当前主题
        /// </summary>
        bool GetAspect();

        /// <summary>
        /// 数据上报
        /// </summary>
        void Report(string eventName, List<KeyValuePair<string, object>> pair);

        /// <summary>
        /// 显示消息框
        /// </summary>
        void ShowDialog(string content, string title);

        /// <summary>
        /// 显示升级界面
        /// </summary>
        void ShowUpgrade();

    }
}
