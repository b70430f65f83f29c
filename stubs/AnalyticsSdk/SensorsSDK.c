/* Stand-in for bin\SensorsSDK.dll (see record.h): records each call; event handles count up
 * from 1 and are checked, so a property set on an unknown handle is recorded as dropped. */
#include "record.h"

#define LIB "SensorsSDK"
#define W 4096
#define MAX_EVENTS 4096

static int started;
static int next_event = 1;
static unsigned char live[MAX_EVENTS];

static int known(int key)
{
    return key > 0 && key < MAX_EVENTS && live[key];
}

int CreateSensorsEvent(void)
{
    int key = next_event < MAX_EVENTS ? next_event++ : 0;
    if (key)
        live[key] = 1;
    record(LIB, "CreateSensorsEvent\t%d", key);
    return key;
}

void setProtiesNodeString(int key, const uint16_t *name, const uint16_t *value)
{
    char a[W], b[W];
    record(LIB, "setProtiesNodeString\t%d\t%s\t%s%s", key, utf8(name, a, W), utf8(value, b, W), known(key) ? "" : "\tdropped");
}

void setProtiesNodeNumber(int key, const uint16_t *name, int value)
{
    char a[W];
    record(LIB, "setProtiesNodeNumber\t%d\t%s\t%d%s", key, utf8(name, a, W), value, known(key) ? "" : "\tdropped");
}

void setProtiesNodeBool(int key, const uint16_t *name, BOOL value)
{
    char a[W];
    record(LIB, "setProtiesNodeBool\t%d\t%s\t%d%s", key, utf8(name, a, W), value ? 1 : 0, known(key) ? "" : "\tdropped");
}

void setProtiesNodeDateTime(int key, const uint16_t *name, const uint16_t *value)
{
    char a[W], b[W];
    record(LIB, "setProtiesNodeDateTime\t%d\t%s\t%s%s", key, utf8(name, a, W), utf8(value, b, W), known(key) ? "" : "\tdropped");
}

void DestoryEvent(int key)
{
    record(LIB, "DestoryEvent\t%d", key);
    if (known(key))
        live[key] = 0;
}

void TrackSensorsEvent(int key, const uint16_t *eventName)
{
    char a[W];
    record(LIB, "TrackSensorsEvent\t%d\t%s%s", key, utf8(eventName, a, W), started && known(key) ? "" : "\tdropped");
}

BOOL StartSensors(SensorsInitInfo *info)
{
    if (!info || !info->strServerUrl || !*info->strServerUrl)
        return 0;
    record_start(LIB, info);
    started = 1;
    return 1;
}

void RegisterSuperProperties(int key)
{
    record(LIB, "RegisterSuperProperties\t%d", key);
}

void ClearSuperProperties(void)
{
    record(LIB, "ClearSuperProperties");
}

void SensorsLogin(const uint16_t *loginId)
{
    char a[W];
    record(LIB, "SensorsLogin\t%s", utf8(loginId, a, W));
}

void EnableLog(BOOL enable)
{
    record(LIB, "EnableLog\t%d", enable ? 1 : 0);
}

void Shutdown(void)
{
    record(LIB, "Shutdown");
    started = 0;
}
