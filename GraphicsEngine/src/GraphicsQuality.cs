/*
 * Render quality levels, with Low as 0 and High as 100.
 */
namespace GraphicsEngine
{
    public enum GraphicsQuality
    {
        Low,
        High = 100
    }
}
