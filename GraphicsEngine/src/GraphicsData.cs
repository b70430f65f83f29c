/*
 * Describes a raw pixel buffer by pointer, size and row stride; GetLength returns Height times
 * Stride and throws OverflowException when the product overflows an int.
 */
namespace GraphicsEngine;

using System;
using System.Runtime.CompilerServices;

public struct GraphicsData
{
    public nint Data;
    public GraphicsSize Size;
    public int Stride;

    public int GetLength()
    {
        int flag = checked(Size.Height * Stride);
        return flag;
    }
}
