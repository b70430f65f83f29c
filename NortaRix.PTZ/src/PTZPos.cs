/*
 * Mutable camera position holding pan, tilt, iris, zoom and focus as floats.
 */
namespace NortaRix.PTZ
{
    public class PTZPos
    {
        public float Pan { get; set; }
        public float Tilt { get; set; }
        public float Iris { get; set; }
        public float Zoom { get; set; }
        public float Focus { get; set; }
    }
}
