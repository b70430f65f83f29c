/*
 * Names the kinds of animated element a title property can belong to.
 */
namespace NortaRix.WPFTitleRender
{
    public enum AnimationPropertyType2
    {
        TextBlock,
        QRCode,
        Ticker,
        Image,
        Text3D,
        Video
    }
}
