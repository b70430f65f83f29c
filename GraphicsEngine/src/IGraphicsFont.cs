/*
 * Font contract with name, size, style, weight and fill color as properties; decorations such as
 * underline are read and set one location at a time through a getter and setter that take the
 * location.
 */
namespace GraphicsEngine
{
    public interface IGraphicsFont : IGraphicsInterface
    {
        string Name { get; set; }
        float Size { get; set; }

        GraphicsFontStyle Style { get; set; }
        bool get_Decorations(GraphicsTextDecorationLocation d);
        void set_Decorations(GraphicsTextDecorationLocation d, bool Value);
        ColorF FillColor { get; set; }
        GraphicsFontWeight Weight { get; set; }

        string[] GetNames();
    }
}
