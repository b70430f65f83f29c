/*
 * Log message severities, numbered so that Error is 0, Warning is 1 and Info is 2.
 */
namespace GraphicsEngine
{
    public enum GraphicsLoggingSeverity
    {
        Error,
        Warning,
        Info
    }
}
