using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using NortaRix.WPFTitle;

namespace NortaRix.WPFTitleRender
{
    /// <summary>
    /// dll流渲染
    /// </summary>
    public class DLLStreamWPFTitle : WPFTitle
    {
        /// <summary>
        /// dll文件流
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// DLL字幕渲染
        /// </summary>
        /// <param name="stream">dll文件流</param>
        public DLLStreamWPFTitle(Stream stream)
        {
            this.Stream = stream;
        }

        /// <summary>
        /// 创建字幕控件
        /// </summary>
        /// <returns></returns>
        protected override UserControl CreateUC()
        {
            // A MemoryStream is read directly; any other stream is first copied into memory.
            // A null stream falls through to the final null.
            try
            {
                //创建字幕控件
                var ms = Stream as MemoryStream;
                if (ms == null && Stream != null) { ms = new MemoryStream(); Stream.CopyTo(ms); }
                if (ms != null)
                {
                    // Loads the raw bytes as an assembly and takes every type implementing
                    // ITitleControl; when several match, only the first is used.
                    var type = Assembly.Load(ms.ToArray()).GetTypes()
                        .Where(t => t.GetInterfaces().Contains(typeof(ITitleControl))).ToArray();
                    if (type == null || type.Length == 0) { throw new Exception("文件不存在字幕控制器"); }
                    return CreateUserControl(type.First());
                }
            }
            catch
            {
                return null;
            }

            return null;
        }


        /// <summary>
        /// 指定类型创建用户控件
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static UserControl CreateUserControl(Type type)
        {
            // The chosen type must have a public parameterless constructor and derive from
            // UserControl, otherwise the cast or creation throws and the caller gets null.
            var uc = (UserControl)Activator.CreateInstance(type);
            return uc;
        }
    }
}
