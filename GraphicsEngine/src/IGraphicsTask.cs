/*
 * A unit of work that runs when Process is called.
 */
namespace GraphicsEngine
{
    public interface IGraphicsTask
    {
        void Process();
    }
}
