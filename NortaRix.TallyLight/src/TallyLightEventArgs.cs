/*
 * The connection states that tally lights report, and the event payload that carries one of them
 * with an optional exception.
 */
using System;

namespace NortaRix
{
    public enum TallyLightConnectStatus
    {
        Closed = 0,//线程关闭
        Connecting = 1,//正在连接
        Connected = 2,//已连接
        ConnectError = 3,//连接错误
        WriteError = 4,//写入错误
    }
    public class TallyLightEventArgs: EventArgs
    {

        /// <summary>
        /// Error is set only when the caller passes an exception, as on a failed port open; the
        /// single-argument constructor leaves it null.
        /// </summary>
        public TallyLightEventArgs(TallyLightConnectStatus status, Exception ex)
        {
            state = status;
            this.Error = ex;
        }
        public TallyLightConnectStatus state { get; private set; }
        public Exception Error { get; private set; }

        public TallyLightEventArgs(TallyLightConnectStatus state): this(state,null)
        {
        }
    }
}
