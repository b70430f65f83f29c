using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsEngine
{
    /// <summary>
    /// Contains parameters of the "Invalidated" event
    /// </summary>
    public class InvalidatedEventArgs : EventArgs
    {
        /// <summary>
        /// The type of change, or invalidation, that occurred
        /// </summary>
        private InvalidatedType m_Type;

        /// <summary>
        /// Gets the type of change that occurred
        /// </summary>
        /// <returns>One of the values of the InvalidatedType enum.</returns>
        public InvalidatedType Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Initializes a new instance of the InvalidatedEventArgs class
        /// </summary>
        /// <param name="t">Type of change that occurred</param>
        public InvalidatedEventArgs(InvalidatedType t)
        {
            m_Type = t;
        }
    }
}
