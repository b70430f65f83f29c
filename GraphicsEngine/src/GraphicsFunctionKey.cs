/*
 * Control keys valued by their ASCII control codes, so CtrlA is 1, Backspace is 8 and Escape is
 * 27.
 */
namespace GraphicsEngine
{
    public enum GraphicsFunctionKey
    {
        None,
        CtrlA = 1,
        CtrlX = 24,
        CtrlV = 22,
        CtrlC = 3,
        CtrlZ = 26,
        CtrlY = 25,
        Escape = 27,
        Backspace = 0x08,
    }
}
