/* Stand-in for the native analytics SDK (bin\VZDirectorSdk.dll, bin\SensorsSDK.dll) that the
 * meter (011) calls. The analytics service is not here: these libraries send nothing, they only
 * record each call with the values given, one tab-separated line per call, appended to the file
 * named by SENSORS_SDK_LOG (standard error when it is unset). */
#ifndef ANALYTICS_RECORD_H
#define ANALYTICS_RECORD_H

#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;

/* The struct StartSensors takes (SCSdk.cs, SensorsInitInfo): ANSI strings, then 4-byte ints. */
typedef struct {
    const char *strStagingFilePath;
    const char *strServerUrl;
    const char *strDistinctId;
    int bLoginId;
    int iMaxStagingRecordSize;
    int bFistInstall;
} SensorsInitInfo;

/* A wide (UTF-16, LPWStr) string as UTF-8 in buf. */
static const char *utf8(const uint16_t *w, char *buf, size_t size)
{
    size_t n = 0;
    if (!w)
        return "(null)";
    for (; *w && n + 5 < size; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
            w++;
        }
        if (c < 0x80) {
            buf[n++] = (char)c;
        } else if (c < 0x800) {
            buf[n++] = (char)(0xC0 | (c >> 6));
            buf[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            buf[n++] = (char)(0xE0 | (c >> 12));
            buf[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            buf[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            buf[n++] = (char)(0xF0 | (c >> 18));
            buf[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            buf[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            buf[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    buf[n] = 0;
    return buf;
}

/* Appends one line: the library, the entry point and its values. */
static void record(const char *lib, const char *fmt, ...)
{
    const char *path = getenv("SENSORS_SDK_LOG");
    FILE *f = path && *path ? fopen(path, "a") : stderr;
    va_list ap;
    if (!f)
        return;
    fprintf(f, "%s\t", lib);
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    if (f != stderr)
        fclose(f);
    else
        fflush(f);
}

static void record_start(const char *lib, const SensorsInitInfo *info)
{
    record(lib, "StartSensors\t%s\t%s\t%s\t%d\t%d\t%d",
           info->strStagingFilePath ? info->strStagingFilePath : "(null)",
           info->strServerUrl ? info->strServerUrl : "(null)",
           info->strDistinctId ? info->strDistinctId : "(null)",
           info->bLoginId, info->iMaxStagingRecordSize, info->bFistInstall);
}

#endif
