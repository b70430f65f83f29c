/*
 * Event-argument type carrying no data beyond EventArgs.
 */
using System;

namespace NortaRix
{
    public class NortaRixDataSourceEventArgs : EventArgs
    {
        public NortaRixDataSourceEventArgs()
        {
        }
    }
}
