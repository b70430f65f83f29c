/*
 * Font weights on the 100–950 numeric scale, so larger values mean heavier weights; Book and
 * SemiLight fall between Light and Regular.
 */
namespace GraphicsEngine
{
    public enum GraphicsFontWeight
    {
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Book = 325,
        SemiLight = 350,
        Regular = 400,
        Medium = 500,
        DemiBold = 600,
        Bold = 700,
        ExtraBold = 800,
        Black = 900,
        ExtraBlack = 950
    }
}
