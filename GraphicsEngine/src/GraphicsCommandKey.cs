/*
 * Keys that can invoke bound commands: four arrow directions and Delete, plus None.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// 指定可用于调用绑定命令的键。
    /// </summary>
    public enum GraphicsCommandKey
    {
        None = 0,
        Left,
        Right,
        Up,
        Down,
        Delete
    }
}
