/*
 * Reports events through the native SCSdk2 entry points, with the same argument checks,
 * cache-folder deletion and settings struct as SCMeter. Submit builds a native event handle and
 * sets each property by its type instead of sending JSON. Login and Submit always return true, and
 * Shutdown stops the native side.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using VZUtils;

namespace NortaRix.Meter
{
    public class SCMeter2 : IMeter
    {
        public bool Init(string uri, bool isFirstInstall, string cacheFilePath, string uid, bool isDeviceId)
        {
            cacheFilePath.CheckSelfNullOrEmptyThrow(nameof(cacheFilePath));
            uid.CheckSelfNullOrEmptyThrow(nameof(uid));
            uri.CheckSelfNullOrEmptyThrow(nameof(uri));

            if (FileUtil.IsFolderExist(cacheFilePath))
                FileUtil.Delete(cacheFilePath, true);

            var userId = uid;

            var info = new SensorsInitInfo
            {
                bFistInstall = isFirstInstall ? 1 : 0,
                iMaxStagingRecordSize = 256,
                bLoginId = isDeviceId ? 0 : 1,
                strDistinctId = userId,
                strServerUrl = uri,
                strStagingFilePath = cacheFilePath
            };
            return SCSdk2.StartSensors(ref info);
        }

        public bool Login(string uid)
        {
            uid.CheckSelfNullOrEmptyThrow(nameof(uid));

            SCSdk2.SensorsLogin(uid);
            // The native login returns nothing, so success is always reported.
            return true;
        }

        public void Shutdown()
        {
            SCSdk2.Shutdown();
        }

        public bool Submit(string eventName, Dictionary<string, object> exData)
        {
            eventName.CheckSelfNullOrEmptyThrow(nameof(eventName));
            exData.CheckSelfNullThrow(nameof(exData));

            // This is the native handle for this event's properties; it is tracked and then
            // destroyed, in that order, before returning.
            var key = SCSdk2.CreateSensorsEvent();

            foreach (var i in exData)
            {
                var k = i.Key;
                var v = i.Value;

                // Dispatch is on the boxed runtime type: bool, int, long, DateTime and string
                // values are passed on, and any other type or null is skipped silently.
                if (v is bool)
                {
                    var v1 = (bool)v;
                    SCSdk2.setProtiesNodeBool(key, k, v1);
                }
                else if (v is int)
                {
                    var v1 = (int)v;
                    SCSdk2.setProtiesNodeNumber(key, k, v1);
                }
                else if (v is long)
                {
                    var v1 = (long)v;
                    // The native setter takes an int, so long values are cast unchecked;
                    // 4294967297 arrives as 1.
                    SCSdk2.setProtiesNodeNumber(key, k, (int)v1);
                }
                else if (v is DateTime)
                {
                    var v1 = (DateTime)v;
                    // The date is passed as text from DateTime.ToString(), whose format follows
                    // the current culture.
                    SCSdk2.setProtiesNodeDateTime(key, k, v1.ToString());
                }
                else
                {
                    var v1 = v as string;
                    if (v1 != null)
                        SCSdk2.setProtiesNodeString(key, k, v1);
                }
            }

            SCSdk2.TrackSensorsEvent(key, eventName);
            SCSdk2.DestoryEvent(key);
            return true;
        }
    }
}
