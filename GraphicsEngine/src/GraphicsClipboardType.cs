/*
 * Kinds of clipboard content: none, text or objects, with None as zero.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// 定义数据格式，该格式在通过检测可转换到另一种格式的格式来进行接收时使用。
    /// </summary>
    public enum GraphicsClipboardType
    {
        None = 0,
        Text,
        Objects,
    }
}
