namespace GraphicsEngine
{
    /// <summary>
    /// Page1 to Page10 follow TransitionIn implicitly as 11 to 20, so TransitionOut at 50 leaves
    /// room for more pages.
    /// </summary>
    public enum GraphicsEventType
    {
        None,
        TransitionIn = 10,
        Page1,
        Page2,
        Page3,
        Page4,
        Page5,
        Page6,
        Page7,
        Page8,
        Page9,
        Page10,
        TransitionOut = 50,
        DataChangeIn = 60,
        DataChangeOut = 65,
        Continuous = 100,
        // the host commands 022 sorts first (GTAnimationCommandComparetor); no storyboard has them
        GET_PROPERTY = 200,
        SHOW = 201
    }
}
