/*
 * Logging contract with five severity levels; Error and Fatal also accept an exception.
 */
using System;

namespace NortaRix.PTZ
{
    public interface ILogger
    {
        void Info(string text);
        void Debug(string text);
        void Warn(string text);
        void Error(Exception ex);
        void Error(string text);
        void Fatal(Exception ex);
        void Fatal(string text);
    }
}
