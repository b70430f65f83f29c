/*
 * Plain data holder describing a Stream Deck button's device, context and grid position.
 */
namespace NortaRix.StreamDeckAPI
{
    public class StreamDeckButton
    {
        public string Device { get; set; }
        public string Context { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
    }
}
