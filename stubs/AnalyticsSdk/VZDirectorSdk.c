/* Stand-in for bin\VZDirectorSdk.dll (see record.h): records each call; the calls after
 * StartSensors succeed, those before it fail, as no session is open. */
#include "record.h"

#define LIB "VZDirectorSdk"
#define W 4096

static int started;

BOOL StartSensors(SensorsInitInfo *info)
{
    if (!info || !info->strServerUrl || !*info->strServerUrl)
        return 0;
    record_start(LIB, info);
    started = 1;
    return 1;
}

BOOL RegisterSuperProperties(const uint16_t *publicName, const uint16_t *properties)
{
    char a[W], b[W];
    record(LIB, "RegisterSuperProperties\t%s\t%s", utf8(publicName, a, W), utf8(properties, b, W));
    return started;
}

BOOL TrackSensorsMsg(const uint16_t *publicName, const uint16_t *properties)
{
    char a[W], b[W];
    record(LIB, "TrackSensorsMsg\t%s\t%s", utf8(publicName, a, W), utf8(properties, b, W));
    return started;
}

BOOL SensorsLogin(const uint16_t *loginId)
{
    char a[W];
    record(LIB, "SensorsLogin\t%s", utf8(loginId, a, W));
    return started;
}
