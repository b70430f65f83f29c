/*
 * Image sizing modes, stretched or original, with display labels in Description attributes.
 */
using System.ComponentModel;

namespace GraphicsEngine
{
    public enum GraphicsSizeMode
    {
        [Description("伸缩")]
        Stretch,
        [Description("原始")]
        Original,
    }

}
