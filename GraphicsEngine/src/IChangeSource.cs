/*
 * Contract for a source that raises ActiveChanged and reports whether it is active.
 */
namespace GraphicsEngine
{
    public interface IChangeSource
    {
        event ActiveChangedEventHandler ActiveChanged;

        bool IsActive();
    }
}
