namespace GraphicsEngine
{
    /// <summary>
    /// Object to lock on when a property list is read and written from several threads.
    /// </summary>
    public class GraphicsLock
    {
    }
}
