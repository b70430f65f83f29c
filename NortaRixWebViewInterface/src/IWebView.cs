using System.Drawing;
using System.Threading.Tasks;

namespace NortaRix.WebView.Interface
{
    /// <summary>
    /// WebView窗口
    /// </summary>
    public interface IWebView : IBrowser
    {
        /// <summary>
        /// 开始加载页面
        /// </summary>
        public event EventHandler<string> LoadUrlStart;
        /// <summary>
        /// 初始化完成
        /// </summary>
        public event EventHandler OnInitialization;
        /// <summary>
        /// 页面加载结束
        /// </summary>
        public event EventHandler<string> LoadUrlEnd;
        /// <summary>
        /// 页面加载错误
        /// </summary>
        public event EventHandler<Exception> LoadUrlError;
        /// <summary>
        /// 接收代码传递的数据
        /// </summary>
        public event EventHandler<CopyDataEventArgs> CopyDataEvent;
        /// <summary>
        /// 需要源
        /// </summary>
        public event EventHandler<string> OnRequestSource;
        /// <summary>
        /// 出现控制台错误
        /// </summary>
        public event EventHandler<Exception> OnConsoleError;
        /// <summary>
        /// 收到PostMessage消息
        /// </summary>
        public event EventHandler<PostMessageEventArgs> OnPostMessage;

        /// <summary>
        /// 浏览器固定值
        /// </summary>
        public string Fixed { get; set; }

        /// <summary>
        /// 注入对象
        /// </summary>
        /// <param name="objName"></param>
        /// <param name="obj"></param>
        void RegisterObj(string objName, object obj);

        /// <summary>
        /// 释放对象
        /// </summary>
        /// <param name="objName"></param>
        void UnRegisterObj(string objName);

        /// <summary>
        /// 运行js代码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<bool> RunJs(string code);

        /// <summary>
        /// 当加载完成后再运行Js
        /// </summary>
        /// <param name="code"></param>
        void RunJsWhenPageLoaded(string code);


        /// <summary>
        /// 运行js并获得返回值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="code"></param>
        /// <returns></returns>
        Task<T> RunJsWithReturn<T>(string code);

        /// <summary>
        /// 导出js函数
        /// </summary>
        /// <param name="funcName">导出的函数名</param>
        /// <param name="objName">注入的对象名</param>
        /// <param name="hasReturn">需要返回数据</param>
        /// <param name="objMethodName">hasReturn为false时使用,如果注入的Obj中的方法名与js方法名不同则配置该值</param>
        void BindFunction(string funcName, string objName, bool hasReturn = false, string objMethodName = null);

        /// <summary>
        /// 响应源
        /// </summary>
        /// <param name="url"></param>
        void FireRequestSource(string url);

        /// <summary>
        /// 设置代理
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        Task<bool> SetProxy(string address);

        /// <summary>
        /// 加载指定的网站
        /// </summary>
        /// <param name="uri"></param>
        void LoadUri(string uri);

        /// <summary>
        /// 截取预览图
        /// </summary>
        /// <returns></returns>
        Task<Image> CapturePreview();
    }

}
