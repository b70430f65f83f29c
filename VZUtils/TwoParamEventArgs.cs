/*
 * Pair payload for events: both values are set once in the constructor and can only be read from
 * outside.
 */
using System;

namespace VZUtils
{
    /// <summary>
    /// Event data carrying two values.
    /// </summary>
    public class TwoParamEventArgs<T1, T2> : EventArgs
    {
        public TwoParamEventArgs(T1 param1, T2 param2)
        {
            Param1 = param1;
            Param2 = param2;
        }

        public T1 Param1 { get; private set; }

        public T2 Param2 { get; private set; }
    }
}
