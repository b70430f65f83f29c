/*
 * Carries the data item an event concerns and a Handled flag for handlers.
 */
namespace GraphicsEngine;

public class GraphicsDataEventArgs : System.EventArgs
{
    public IGraphicsDataItem Item;
    public bool Handled;
}
