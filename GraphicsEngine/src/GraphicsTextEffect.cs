/*
 * Text effects that can be combined: Uppercase and SingleLine are separate bits, so both together
 * give 3.
 */
using System;

namespace GraphicsEngine
{
    [Flags]
    public enum GraphicsTextEffect
    {
        None = 0,
        Uppercase = 0x0001,
        SingleLine = 0x0002,
    }
}
