/*
 * Output frame formats. Each member carries a GraphicsFormatAttribute with a pixel width, a pixel
 * height and a name. Each portrait member swaps its landscape counterpart's dimensions, so HD1080
 * is 1920×1080 and HD1080Portrait is 1080×1920.
 */
namespace GraphicsEngine
{
    public enum GraphicsFormat
    {
        [GraphicsFormatAttribute(width:1920, height:1080, "HD1080")]
        HD1080,
        [GraphicsFormatAttribute(width: 1280, height: 720, "HD720")]
        HD720,
        [GraphicsFormatAttribute(width: 3840, height: 2160, "UHD2160")]
        UHD2160,
        [GraphicsFormatAttribute(width: 1080, height: 1920, "HD1080Portrait")]
        HD1080Portrait,
        [GraphicsFormatAttribute(width: 720, height: 1280, "HD720Portrait")]
        HD720Portrait,
        [GraphicsFormatAttribute(width: 2160, height: 3840, "UHD2160Portrait")]
        UHD2160Portrait
    }
}
