/*
 * Loads a title control from a DLL on disk. The constructor only stores the path, and CreateUC
 * passes it to Helper.LoadTitleDll when the WPFTitle base asks for the control.
 */
using NortaRix.WPFTitle;
using System.Windows.Controls;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// dll文件渲染
    /// </summary>
    public class DLLFileWPFTitle: WPFTitle
    {
        /// <summary>
        /// 字幕文件路径
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// DLL字幕渲染
        /// </summary>
        /// <param name="filePath">dll文件路径</param>
        public DLLFileWPFTitle(string filePath)
        {
            // Nothing is read here; the file is first touched when CreateUC runs.
            this.FilePath = filePath;
        }

        /// <summary>
        /// 创建字幕控件
        /// </summary>
        /// <returns></returns>
        protected override UserControl CreateUC()
        {
            try
            {
                return Helper.LoadTitleDll(FilePath);
            }
            catch
            {
                // Any exception thrown while loading is swallowed, so the caller gets a null
                // control instead of an error.
                return null;
            }
        }
    }
}
