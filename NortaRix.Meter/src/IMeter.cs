/*
 * Contract for an event reporter: initialize with server and cache settings, log in, submit
 * events, shut down.
 */
using System.Collections.Generic;

namespace NortaRix.Meter
{
    public interface IMeter
    {
        bool Init(string uri, bool isFirstInstall, string cacheFilePath, string uid, bool isDeviceId);

        bool Login(string uid);

        bool Submit(string eventName, Dictionary<string, object> exData);

        void Shutdown();
    }
}
