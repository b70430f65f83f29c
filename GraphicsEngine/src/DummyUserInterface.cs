/*
 * Ignores cursor and clipboard writes; clipboard reads always return an empty string.
 */
namespace GraphicsEngine
{
    public class DummyUserInterface : GraphicsUserInterface
    {
        public override void SetCursor(GraphicsCursor c) { }
        public override void SetClipboard(string value) { }
        public override string GetClipboard()
        {
            return "";
        }
    }
}
