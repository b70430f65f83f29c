using System;

namespace NortaRix.ThirdStreamPlugin2.Interface;

internal static class TypeExt
{
    /// <summary>
    /// True when a value of type t can be used as target: the same type, a subclass or an
    /// implementation of it.
    /// </summary>
    public static bool Is(this Type t, Type target)
    {
        return target.IsAssignableFrom(t);
    }
}
