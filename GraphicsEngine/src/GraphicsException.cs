/*
 * Message-only exception that the factory throws for input too short to classify and for paths
 * that do not exist.
 */
using System;

namespace GraphicsEngine
{
    public class GraphicsException : Exception
    {
        public GraphicsException(string message)
            : base(message)
        {
        }
    }
}
