/*
 * Sends only the exception message as raw text, not a JsonResult, and skips null inputs or
 * non-positive handles.
 */
using System;

namespace WindowStartup
{
    public static class SendErrorExt
    {
        public static void SendError(this Exception ex, LaunchArgs args)
        {
            if (ex == null || args == null || args.recvHandle <= 0) return;
            VZUtils.WindowsApi.SendCopyDataStruct((IntPtr)args.recvHandle, ex.Message);
        }
    }
}
