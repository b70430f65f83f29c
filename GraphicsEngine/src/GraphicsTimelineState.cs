/*
 * Timeline playback states with explicit values from 0 for None to 3 for Stopped.
 */
namespace GraphicsEngine
{
    public enum GraphicsTimelineState
    {
        None = 0,
        Running = 1,
        Holding = 2,
        Stopped = 3
    }
}
