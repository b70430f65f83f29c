using System.Collections.Generic;
using System.IO;
using VZUtils;

namespace TaldeFen
{
    /// <summary>
    /// 字幕资源的接口
    /// </summary>
    internal interface ITitleSource
    {
        /// <summary>
        /// 保存原始字幕为流
        /// </summary>
        /// <returns></returns>
        Stream SaveOriginTitle();
        /// <summary>
        /// 读取字幕图片
        /// </summary>
        /// <returns></returns>
        byte[] ReadThumbnal();
        /// <summary>
        /// 传输单个文件路径,进行包装
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Stream Package(string path);

        /// <summary>
        /// 传输多个文件路径,进行包装
        /// </summary>
        /// <param name="uriList"></param>
        /// <returns></returns>
        Stream Package(List<string> uriList);
    }
}
