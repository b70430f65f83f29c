/*
 * Turns a loaded VZMPKGFile into an IMaterialSource by comparing its HeadInfo.type against each
 * package type in turn and building the matching handler around that same file object. No state is
 * kept between calls, so each call is independent.
 */
namespace NortaRix.VZMPKG
{
    /// <summary>
    /// Picks the IMaterialSource handler from the header's type field.
    /// </summary>
    internal static class MaterialSourceFactory
    {

        /// <summary>
        /// The file is read directly in the first test, so a null argument throws a
        /// NullReferenceException rather than returning null.
        /// </summary>
        public static IMaterialSource Create(VZMPKGFile nortarixTitleFile)
        {
            // Because the tests form an else-if chain, at most one branch assigns this variable;
            // later tests are skipped once one matches.
            IMaterialSource s = null;

            // VirtualSet, VirtualSet3D and VirtualSet3DFigure all share VirtualSetSource, so they
            // are packed and unpacked the same way.
            if (nortarixTitleFile.HeadInfo.type == PKGSourceType.XAML)
            {
                s = new XamlTitleSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.GT)
            {
                s = new GTTitleSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.VirtualSet)
            {
                s = new VirtualSetSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.PPT)
            {
                s = new PPTSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.Image)
            {
                s = new ImageSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.Video)
            {
                s = new VideoSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.Audio)
            {
                s = new AudioSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.LUT)
            {
                s = new LUTSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.VirtualSet3D)
            {
                // The factory passes only the file, with no flag saying which of the three
                // virtual-set types matched.
                s = new VirtualSetSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.VirtualSet3DFigure)
            {
                s = new VirtualSetSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.AE)
            {
                s = new AESource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.Mask)
            {
                s = new MaskSource(nortarixTitleFile);
            }
            else if (nortarixTitleFile.HeadInfo.type == PKGSourceType.MultiImageSource)
            {
                // The class and the enum member share a name, but the comparison qualifies the
                // member with PKGSourceType, so the two don't clash.
                s = new MultiImageSource(nortarixTitleFile);
            }
            // Null when the type matches no branch, so callers must check before use.
            return s;
        }

    }
}
