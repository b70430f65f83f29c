using System;
using System.Runtime.Serialization;

namespace NortaRix.PTZ
{
    /// <summary>
    /// Generic exception type for PTZ exceptions.
    /// </summary>
    [Serializable]
    public class PTZException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PTZException class.
        /// </summary>
        public PTZException() : base() { }

        /// <summary>
        /// Initializes a new instance of the PTZException class.
        /// </summary>
        /// <param name="message">Error message.</param>
        public PTZException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the PTZException class.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">Inner exception that caused this exception to be raised.</param>
        public PTZException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the PTZException class.
        /// </summary>
        /// <param name="info">Object holds the serialized data for this exception</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected PTZException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
