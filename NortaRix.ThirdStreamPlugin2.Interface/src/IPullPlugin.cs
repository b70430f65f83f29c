/*
 * Pull contract that takes JSON messages and returns a pull URL for an address.
 */
using System;

namespace NortaRix.ThirdStreamPlugin2.Interface;

public interface IPullPlugin: IAgentHolder
{
    void OnMessageHandler(string json);
    string GetPullUrl(string address, IntPtr hwnd, TimeSpan timeout, TimeSpan killAfterTime);
}
