namespace NortaRix.WebView.Interface
{
    /// <summary>
    /// WebView核心帮助器
    /// </summary>
    public interface IWebViewHelper
    {
        /// <summary>
        /// AppData文件夹的路径
        /// </summary>
        string AppDataFolder { get; }
        /// <summary>
        /// runtime文件夹的路径
        /// </summary>
        string RuntimePath { get; }
        /// <summary>
        /// 支持
        /// </summary>
        bool Support { get; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="appDataFolder">缓存路径</param>
        /// <param name="runtimePath">runtime文件夹的位置</param>
        void Init(string appDataFolder, string runtimePath);

        /// <summary>
        /// 清除缓存
        /// </summary>
        void ClearCache();
    }
}
