/*
 * Chooses the IMaterialSource for a package from the type stored in its head. XAML, GT, VirtualSet
 * and VirtualSet3D map to XAMLMaterialSource and Image to ImageMaterialSource; any other type
 * throws NotSupportedException.
 */
using System;
using System.Runtime.CompilerServices;

namespace NortaRix.VZMPKG
{
    internal static class MaterialSourceFactory
    {
        public static IMaterialSource Create(VZMPKGFile file)
        {
            // Reading HeadInfo decrypts the head if it is not loaded yet, so the file must have
            // been opened for read or had its head assigned.
            var headInfo = file.HeadInfo;
            switch(headInfo.type)
            {
                case PKGSourceType.XAML:
                case PKGSourceType.GT:
                case PKGSourceType.VirtualSet:
                case PKGSourceType.VirtualSet3D:
                    return new XAMLMaterialSource(file);
                case PKGSourceType.Image:
                    return new ImageMaterialSource(file);
            }
            throw new NotSupportedException(string.Format("type = {0} is not supported", headInfo.type));
        }
    }
}
