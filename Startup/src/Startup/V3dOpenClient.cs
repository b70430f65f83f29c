/*
 * Declares enums for link file type, scene aspect ratio and scene mode, the latter two being the
 * value sets of the -a and -m options.
 */
namespace Startup
{
    public enum LinkFileType
    {
        UNKNOW,
        NORTARIX
    }


    public enum SceneAspectRatio
    {
        _16_9,
        _9_16
    }

    public enum SceneMode
    {
        Default,
        ECommerce
    }
}
