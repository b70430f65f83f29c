/*
 * Ways of placing a model's perspective: from an offset or centered.
 */
namespace GraphicsEngine
{
    public enum GraphicsPerspective
    {
        Offset,
        Centered
    }
}
