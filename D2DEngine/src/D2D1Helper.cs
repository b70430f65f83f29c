/*
 * Fills a Matrix3x2 by reference as a pure translation, overwriting all six elements.
 */
using SharpDX;

namespace D2DEngine;

public class D2D1Helper
{
    public static void D2D1MakeTranslationMatrix(float x, float y, ref Matrix3x2 matrix)
    {
        matrix.M11 = 1f;
        matrix.M12 = 0f;
        matrix.M21 = 0f;
        matrix.M22 = 1f;
        matrix.M31 = x;
        matrix.M32 = y;
    }
}
