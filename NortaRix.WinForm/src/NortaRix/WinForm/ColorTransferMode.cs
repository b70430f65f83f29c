namespace NortaRix.WinForm
{
    /// <summary>
    /// What the curves of a CurveControl map: the red, green and blue channels, or luminosity.
    /// </summary>
    public enum ColorTransferMode
    {
        Luminosity,
        Rgb
    }
}
