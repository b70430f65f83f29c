/*
 * Contract for one named data item with a type, flags and a string value; GetInterface returns a
 * view selected by the given Type.
 */
using System;

namespace GraphicsEngine
{
    public interface IGraphicsDataItem
    {
        string Name { get; }
        GraphicsDataType Type { get; }
        GraphicsDataFlags Flags { get; }

        string Value { get; set; }

        void SetInitialValue(string v);

        IGraphicsInterface GetInterface(Type t);
    }
}
