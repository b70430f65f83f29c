/*
 * Receiver for log messages, each tagged with a severity.
 */
namespace GraphicsEngine
{
    public interface IGraphicsLogWriter
    {
        void Write(GraphicsLoggingSeverity s, string message);
    }
}
