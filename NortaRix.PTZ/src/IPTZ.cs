/*
 * Asynchronous camera-control contract: connect by string, read or set a PTZPos, send zoom, focus
 * and pan/tilt commands with speeds, and set tally.
 */
using System.Threading.Tasks;

namespace NortaRix.PTZ
{
    /// <summary>
    /// Adds a position move that takes separate pan/tilt and zoom speeds.
    /// </summary>
    public interface IPTZ2 : IPTZ
    {
        Task SetPos2(PTZPos p, float panTiltSpeed, float zoomSpeed);
    }
    public interface IPTZ
    {
        Task Connect(string connection);
        Task Disconnect();
        bool IsConnected();
        Task<PTZPos> GetPosition();
        Task SetPos(PTZPos p);
        Task SetZoom(ZoomCmd z, float speed);
        Task SetFocus(FocusCmd f, float speed);
        Task SetPanTilt(PanTiltCmd pt, float panSpeed, float tiltSpeed);
        Task SetTally(bool preview, bool output);
    }
}
