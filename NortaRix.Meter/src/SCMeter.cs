/*
 * Reports events through the native SCSdk entry points. Init checks its arguments, deletes any
 * folder at the cache path, and then starts the native side with a settings struct. Login and
 * Submit forward directly, with Submit sending all properties as one JSON string. Shutdown does
 * nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using VZUtils;

namespace NortaRix.Meter
{
    public class SCMeter : IMeter
    {
        public bool Init(string uri, bool isFirstInstall, string cacheFilePath, string uid, bool isDeviceId)
        {
            cacheFilePath.CheckSelfNullOrEmptyThrow(nameof(cacheFilePath));
            uid.CheckSelfNullOrEmptyThrow(nameof(uid));
            uri.CheckSelfNullOrEmptyThrow(nameof(uri));

            // Any earlier folder at the cache path is removed before that path becomes the staging
            // location.
            if (FileUtil.IsFolderExist(cacheFilePath))
                FileUtil.Delete(cacheFilePath, true);

            var userId = uid;

            // The flags become 0/1 ints, and bLoginId is inverted, so isDeviceId true gives 0.
            var info = new SensorsInitInfo
            {
                bFistInstall = isFirstInstall ? 1 : 0,
                iMaxStagingRecordSize = 256,
                bLoginId = isDeviceId ? 0 : 1,
                strDistinctId = userId,
                strServerUrl = uri,
                strStagingFilePath = cacheFilePath
            };
            return SCSdk.StartSensors(ref info);
        }

        public bool Login(string uid)
        {
            uid.CheckSelfNullOrEmptyThrow(nameof(uid));
            return SCSdk.SensorsLogin(uid);
        }

        public void Shutdown()
        {
        }

        public bool Submit(string eventName, Dictionary<string, object> exData)
        {
            eventName.CheckSelfNullOrEmptyThrow(nameof(eventName));
            exData.CheckSelfNullThrow(nameof(exData));

            return SCSdk.TrackSensorsMsg(eventName, JsonConvert.SerializeObject(exData));
        }
    }
}
