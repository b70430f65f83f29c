/*
 * Event data that pairs a GraphicsObject with the property-change event args describing what
 * changed on it.
 */
using System;

namespace GraphicsEngine
{
    public class GraphicsObjectEventArgs : EventArgs
    {
        public GraphicsObject Object;
        public GraphicsPropertyEventArgs PropertyEvent;

        public GraphicsObjectEventArgs(GraphicsObject ob, GraphicsPropertyEventArgs e)
        {
            Object = ob;
            PropertyEvent = e;
        }
    }
}
