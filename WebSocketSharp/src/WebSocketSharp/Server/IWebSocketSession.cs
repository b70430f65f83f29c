using System;

namespace WebSocketSharp.Server
{
    /// <summary>
    /// Exposes the methods and properties used to access the information in a session
    /// of the <see cref="WebSocketBehavior"/>.
    /// </summary>
    /// <remarks>
    /// This interface is not intended for the general use.
    /// </remarks>
    public interface IWebSocketSession
    {
        /// <summary>
        /// Gets the unique ID of the session.
        /// </summary>
        /// <value>
        /// A <see cref="string"/> that represents the unique ID of the session.
        /// </value>
        string ID { get; }

        /// <summary>
        /// Gets the time that the session has started.
        /// </summary>
        /// <value>
        /// A <see cref="DateTime"/> that represents the time that the session has started.
        /// </value>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the WebSocket instance used in the session.
        /// </summary>
        /// <value>
        /// A <see cref="WebSocketSharp.WebSocket"/> instance.
        /// </value>
        WebSocket WebSocket { get; }
    }
}
