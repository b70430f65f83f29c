/*
 * Bit flags for a data item's state, combinable with bitwise OR, and a two-value enum that tells
 * text items from image items.
 */
using System;

namespace GraphicsEngine
{
    [Flags]
    public enum GraphicsDataFlags
    {
        None = 0,
 
        Hidden     = 0x0001,
        NoEvents   = 0x0002,
        ShowVisible= 0x0004,
        Static     = 0x0008,
        Read       = 0x0010,
        Resolved   = 0x0020,
        Gfx        = 0x0040,
    }

    public enum GraphicsDataType
    {
        Text = 0,
        Image 
    }
}
