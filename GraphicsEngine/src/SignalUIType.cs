/*
 * UI lifecycle signals: closed or loaded.
 */
namespace GraphicsEngine
{
    public enum SignalUIType
    {
        Closed,
        Loaded
    }
}
