/*
 * Ticker settings for type, direction and speed, all readable and writable.
 */
namespace GraphicsEngine
{
    public interface IGraphicsTicker : IGraphicsInterface
    {
        GraphicsTickerType Type { get; set; }
        GraphicsTickerDirection Direction { get; set; }
        float Speed { get; set; }

    }
}
