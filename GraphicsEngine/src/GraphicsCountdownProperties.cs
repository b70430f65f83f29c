/*
 * Holds a countdown's settings (two long values, a reverse flag and a format string), plus its
 * Stopped, Playing or Paused state.
 */
namespace GraphicsEngine
{
    /// <summary>
    /// 指示有关时间倒数的信息。
    /// </summary>
    public struct GraphicsCountdownProperties
    {
        public long Duration;

        public long Start;

        public bool Reverse;

        public string Format;
    }

    /// <summary>
    /// 指示时间倒数的状态。
    /// </summary>
    public enum GraphicsCountdownState
    {
        Stopped,

        Playing,

        Paused,
    }
}
