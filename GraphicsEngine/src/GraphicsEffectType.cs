/*
 * Effect kinds with numeric codes that step by ten, skipping 60 between FlipY and Reflection.
 */
namespace GraphicsEngine
{
    public enum GraphicsEffectType
    {
        None = 0,
        GaussianBlur = 10,
        Shadow = 20,
        Skew = 30,
        FlipX = 40,
        FlipY = 50,
        Reflection = 70,
        Composite = 80
    }
}
