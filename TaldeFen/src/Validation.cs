namespace TaldeFen
{
    /// <summary>
    /// IsAvailable covers expiry by time or by use count, as in ExpireMode. Use follows each
    /// execution.
    /// </summary>
    public interface Validation
    {
        /// <summary>
        /// 检查字幕是否可以见
        /// </summary>
        bool IsVisible(NortaRixTitleFile file);
        /// <summary>
        /// 检查字幕是否可以使用,通过时间或者使用次数等方式检查
        /// </summary>
        bool IsAvailable(NortaRixTitleFile file);
        /// <summary>
        /// 字幕被执行后调用
        /// </summary>
        void Use(NortaRixTitleFile file);
    }
}
