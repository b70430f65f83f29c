/*
 * Command and connection-kind values shared by the PTZ interfaces and attribute in this namespace.
 */
namespace NortaRix.PTZ
{
    public enum PTZConnectionType
    {
        None, IP, Url, 
    }
    public enum PanTiltCmd
    {
        Stop, Home, Up, Down, Left, Right, UpLeft, UpRight, DownLeft, DownRight,
    }

    public enum ZoomCmd
    {
        Stop, Tele, Wide,
    }

    public enum FocusCmd
    {
        Stop, Far, Near, Auto, Manual,
    }
}
