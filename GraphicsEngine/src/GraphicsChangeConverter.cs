/*
 * Base type for objects that turn a value and a change into a new value.
 */
using System;
using GraphicsEngine;


namespace GraphicsEngine
{
    public abstract class GraphicsChangeConverter
    {
        public abstract object Convert(object value, object change);

    }
}
