/*
 * Holds the settings for opening a Miniblink window: the owner handle, title, size, proxy, start
 * address, load-end callbacks, scripts to run after loading, and display flags. The three Create
 * overloads each fill a different subset of these. Anything an overload does not take keeps its
 * default, so consumers must expect null callbacks, a null JSScripts, a null IsTransparent and a
 * false FllowTitle.
 */
using Miniblink;
using System.Drawing;

namespace MB
{
    public class CreateMBParam
    {
        /// <summary>
        /// 父窗口
        /// </summary>
        public nint Opener { get; set; }
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 窗口大小
        /// </summary>
        public System.Drawing.Size Size { get; set; }

        /// <summary>
        /// 代理设置
        /// </summary>
        public object Proxy { get; set; }

        /// <summary>
        /// //地址
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// 地址加载完成回调（主要是iframe加载完成后）
        /// </summary>
        public Action<MiniblinkForm, NetResponseEventArgs> UriLoadEndCallback { get; set; }

        /// <summary>
        /// 需要在窗体加载完成后执行的js脚本
        /// </summary>
        public string[]? JSScripts { get; set; }

        /// <summary>
        /// Receives LoadUrlEndArgs, unlike UriLoadEndCallback, which receives NetResponseEventArgs.
        /// Only the third Create overload sets it; the other two leave it null.
        /// </summary>
        public Action<MiniblinkForm, LoadUrlEndArgs> MainUriLoadEndCallback { get; set; }

        /// <summary>
        /// 是否透明窗体
        /// </summary>
        public bool? IsTransparent { get; set; }

        /// <summary>
        /// 使element Title跟textblock 为以display:block的方式显示到窗体上，方便处理
        /// </summary>
        public bool FllowTitle { get; set; }


        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="opener">打开者，父窗口</param>
        /// <param name="title">窗口标题</param>
        /// <param name="size">大小</param>
        /// <param name="uri">地址</param>
        /// <param name="proxy">代理</param>
        /// <param name="uriLoadEndCallback">加载完成回调（主要是iframe加载完成后）</param>
        /// <param name="jsScripts">需要在窗体加载完成后执行的js脚本</param>
        /// <returns></returns>
        public static CreateMBParam Create(nint opener, string title, Size size, string uri, object proxy, Action<MiniblinkForm, NetResponseEventArgs> uriLoadEndCallback, params string[] jsScripts)
        {
            // With no scripts passed, params yields an empty array, so JSScripts is non-null here.
            // IsTransparent and FllowTitle are never set by any overload and must be assigned
            // afterwards.
            return new CreateMBParam() { Opener = opener, Title = title, Size = size, Uri = uri, Proxy = proxy, UriLoadEndCallback = uriLoadEndCallback, JSScripts = jsScripts };
        }
        public static CreateMBParam Create(nint opener, string title, Size size, string uri, object proxy)
        {
            // Leaves both callbacks and JSScripts null.
            return new CreateMBParam() { Opener = opener, Title = title, Size = size, Uri = uri, Proxy = proxy };
        }
        /// <summary>
        /// 创建MBWindow参数
        /// </summary>
        /// <param name="mainUriLoadEndCallback"></param>
        /// <returns></returns>
        public static CreateMBParam Create(nint opener, string title, Size size, string uri, object proxy, Action<MiniblinkForm, NetResponseEventArgs> uriLoadEndCallback, Action<MiniblinkForm, LoadUrlEndArgs> mainUriLoadEndCallback, params string[] jsScripts)
        {
            return new CreateMBParam() { Opener = opener, Title = title, Size = size, Uri = uri, Proxy = proxy, UriLoadEndCallback = uriLoadEndCallback, JSScripts = jsScripts, MainUriLoadEndCallback = mainUriLoadEndCallback };
        }
    }
}
