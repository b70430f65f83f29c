/*
 * Graphics interface that exposes visibility you can read and set.
 */
namespace GraphicsEngine
{
    public interface IGraphicsObject : IGraphicsInterface
    {
        bool Visible { get; set; }

        
    }
}
