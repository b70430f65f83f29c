/*
 * Texture wrap modes (clamp, wrap or mirror), with display labels in Description attributes.
 */
namespace GraphicsEngine
{
    using System.ComponentModel;

    public enum GraphicsWrap
    {
        [Description("固定")]
        Clamp,
        [Description("缠绕")]
        Wrap,
        [Description("反射")]
        Mirror
    }
}
