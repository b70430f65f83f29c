namespace GraphicsEngine
{
    /// <summary>
    /// Marker for the interfaces a data item hands out through GetInterface.
    /// </summary>
    public interface IGraphicsInterface
    {
    }
}
