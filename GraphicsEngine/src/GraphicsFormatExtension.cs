/*
 * Maps formats to an orientation flag and attaches a width, height and description to
 * GraphicsFormat members.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    public static class GraphicsFormatExtension
    {
        /// <summary>
        /// 竖屏格式返回1, 否则返回0
        /// </summary>
        public static int AspectValue(this GraphicsFormat format)
        {
            if (format == GraphicsFormat.HD720Portrait ||
                format == GraphicsFormat.HD1080Portrait ||
                format == GraphicsFormat.UHD2160Portrait)
            {
                return 1;
            }

            return 0;
        }
    }
    /// <summary>
    /// GraphicsHelper.GetSizeFromFormat reads this attribute back to turn a format into a size.
    /// </summary>
    public class GraphicsFormatAttribute : DescriptionAttribute
    {
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="desc">描述</param>
        public GraphicsFormatAttribute(int width, int height, string desc) :
            base(desc != null ? desc : string.Format("{0}x{1}", width, height))
        {
            // A null desc has already been replaced by the "WxH" text, so Description is never
            // null.
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Always the size text, even when a separate description was given: width 1920 and height
        /// 1080 give "1920x1080".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}x{1}", Width, Height);
        }
    }
}
