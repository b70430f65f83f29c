/*
 * Serialization options as bits, where IncludeAll equals IncludeDefault OR IncludeAnimations (1 |
 * 2 = 3).
 */
namespace GraphicsEngine
{
    using System;

    [Flags]
    public enum GraphicsXMLFlags
    {
        None = 0,
        IncludeDefault = 0x0001,
        IncludeAnimations = 0x0002,
        IncludeAll = 0x0003
    }
}
