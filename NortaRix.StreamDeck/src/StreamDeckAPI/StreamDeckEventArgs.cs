/*
 * Event payload pairing a StreamDeckEvent kind with the StreamDeckButton it concerns, raised by
 * StreamDeckWebSocket for registrations and key presses.
 */
using System;

namespace NortaRix.StreamDeckAPI
{
    public enum StreamDeckEvent
    {
        ButtonRegistered,
        KeyDown,
        KeyUp
    }

    public sealed class StreamDeckEventArgs : EventArgs
    {
        public StreamDeckEvent Event { get; private set; }
        public StreamDeckButton Button { get; private set; }

        public StreamDeckEventArgs(StreamDeckEvent e, StreamDeckButton b)
        {
            Event = e;
            Button = b;
        }
    }
}
