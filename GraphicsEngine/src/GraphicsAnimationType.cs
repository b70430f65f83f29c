namespace GraphicsEngine
{
    /// <summary>
    /// 指定如何根据给定的时间轴的进度来计算动画的值。
    /// </summary>
    public enum GraphicsAnimationAction
    {
        /// <summary>
        /// 不执行任何操作
        /// </summary>
        None = 0,
        /// <summary>
        /// 保持动画的值
        /// </summary>
        Hold = 1
    }

    /// <summary>
    /// 持续动画类型
    /// </summary>
    public enum GraphicsAnimationBuilderType
    {
        /// <summary>
        /// Zoom and ZoomFade register as Fixed; All is 100, apart from the others and not a bit
        /// combination.
        /// </summary>
        Fixed = 0,
        Continuous = 1,
        All = 100
    }
}
