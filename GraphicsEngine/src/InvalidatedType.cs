/*
 * What an invalidation requires: nothing, recomposition, or rendering.
 */
namespace GraphicsEngine
{
    public enum InvalidatedType
    {
        None,
        Composition,
        Render
    }
}
