using System.IO;
using NortaRix.WPFTitle;
using System.Windows.Controls;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// XAML文件通过Stream渲染
    /// </summary>
    public sealed class XAMLStreamWPFTitle : XAMLWPFTitle
    {
        /// <summary>
        /// XAML文件流
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// 使用XAML写的字幕
        /// </summary>
        /// <param name="stream">XAML文件流</param>
        public XAMLStreamWPFTitle(Stream stream) : base()
        {
            this.Stream = stream;
        }

        /// <summary>
        /// 创建字幕控件
        /// </summary>
        /// <returns></returns>
        protected override UserControl CreateUC()
        {
            // An empty base URI makes LoadXAML parse without a ParserContext, so relative
            // references inside the markup are not resolved against any location.
            return LoadXAML(Stream, string.Empty);
        }
    }
}
