/*
 * Gradient kinds with explicit codes 5 and 6, so neither one is zero.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsGradientType
    {
        [Description("线性")]
        Linear = 0x05,
        [Description("放射")]
        Radial = 0x06
    }
}
