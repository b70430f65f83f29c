using System.Threading.Tasks;

namespace NortaRix.WebView.Interface
{
    /// <summary>
    /// 浏览器控件
    /// </summary>
    public interface IBrowser
    {
        /// <summary>
        /// 网址
        /// </summary>
        public string Uri { get; }

        /// <summary>
        /// 对象注册成功
        /// </summary>
        public event EventHandler<string> OnRegisterObjectSuccess;

        /// <summary>
        /// 清空缓存
        /// </summary>
        /// <returns></returns>
        Task ClearCacheAsync();
    }
}
