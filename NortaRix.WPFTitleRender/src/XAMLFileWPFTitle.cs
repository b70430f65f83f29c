/*
 * Loads a title from a XAML file on disk. CreateUC reads the file through FilterStream, which
 * renames vMixTitleLibrary references, then parses the result with LoadXAML.
 */
using NortaRix.WPFTitle;
using System.Windows.Controls;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// xaml文件渲染
    /// </summary>
    public sealed class XAMLFileWPFTitle : XAMLWPFTitle
    {
        /// <summary>
        /// 字幕文件路径
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// 使用vmix语法写的字幕
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public XAMLFileWPFTitle(string filePath) : base()
        {
            this.FilePath = filePath;

        }

        /// <summary>
        /// 创建字幕控件
        /// </summary>
        /// <returns></returns>
        protected override UserControl CreateUC()
        {
            // The filtered stream is disposed when CreateUC returns, after LoadXAML has finished
            // reading it.
            using var stream = FilterStream(FilePath);
            // A non-empty path makes LoadXAML set a parser base URI built from it by ToBaseUri.
            return LoadXAML(stream, FilePath);
        }

    }
}
