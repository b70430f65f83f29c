/*
 * Modes for applying an effect, with explicit values 0, 10 and 20 that leave gaps between members.
 */
namespace GraphicsEngine
{
    public enum GraphicsEffectMode
    {
        Replace,
        Shadow = 10,
        Finish = 20
    }
}
