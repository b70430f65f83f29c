/*
 * Easing curves for animated values, with explicit numeric codes spaced apart from 0 to 40.
 */
namespace GraphicsEngine
{
    public enum GraphicsInterpolation
    {
        Linear = 0,
        CubicEasingInOut = 10,
        CubicEasingIn = 15,
        CubicEasingOut = 20,
        BounceIn = 30,
        BounceOut = 40,
    }
}
