/* Stand-in for bpaas_api.dll, the dorvovik (face pay / customer screen) SDK that
 * dorvovik/api/DorvovikNative.cs loads with LoadLibrary from
 * extend/dorvovik/ant-dorvovik/bpaas_api.dll (build.sh puts this library there under that name).
 * Each call is appended to <spool dir>/dorvovik.log (see spool.h) with what the program handed it
 * (the basket, trade and pay result JSON), then answered through the callback, code 1000 = done.
 * The device id answered for the meta info and biz tid is this machine's /etc/machine-id.
 * Face pay (start_service with page faceVerify, operateType verify): the face the customer presents
 * is the file <spool dir>/face.txt, one line "<alipayUid> <pay code>"; it is taken (deleted) and
 * answered as a recognised buyer with that pay code. With no such file the customer cancels (Z6002). */
#include <string.h>
#include <time.h>
#include "spool.h"

typedef void (*response_cb)(int seed, int code, const char *subCode, const char *subMsg,
                            const char *result);
typedef void (*string_cb)(int seed, const char *result);

static void record(const char *call, const char *appId, const char *arg, const char *json)
{
    char path[4096];
    spool_path(path, sizeof path, "dorvovik", ".log");
    FILE *f = fopen(path, "ab");
    if (!f) return;
    fprintf(f, "%s %s %s %s\n", call, appId, arg, json);
    fclose(f);
}

static const char *device_id(void)
{
    static char id[64];
    FILE *f = fopen("/etc/machine-id", "r");
    if (f) {
        if (!fgets(id, sizeof id, f)) id[0] = 0;
        fclose(f);
    }
    id[strcspn(id, "\r\n")] = 0;
    return id;
}

void dorvovik_init(int seed, const char *appId, const char *appVersion, const char *json,
                   response_cb process, response_cb finish)
{
    record("init", appId, appVersion, json);
    finish(seed, 1000, "", "", "{}");
}

void dorvovik_get_meta_info(int seed, const char *appId, const char *json,
                            response_cb process, response_cb finish)
{
    char result[256];
    record("get_meta_info", appId, "", json);
    snprintf(result, sizeof result, "{\"appId\":\"%s\",\"deviceId\":\"%s\"}", appId, device_id());
    finish(seed, 1000, "", "", result);
}

void dorvovik_start_service(int seed, const char *appId, const char *serviceCode, const char *json,
                            response_cb process, response_cb finish)
{
    char path[4096], uid[128] = "", code[128] = "", result[1024];
    FILE *f;
    record("start_service", appId, serviceCode, json);
    if (!strstr(json, "\"page\":\"faceVerify\"") || !strstr(json, "\"operateType\":\"verify\"")) {
        finish(seed, 1000, "", "", "{}");
        return;
    }
    spool_path(path, sizeof path, "face", ".txt");
    f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%127s %127s", uid, code) != 2) uid[0] = code[0] = 0;
        fclose(f);
        remove(path);
    }
    if (code[0])
        snprintf(result, sizeof result, "{\"result\":{\"extInfo\":{\"code\":1000,\"subCode\":\"\",\"subMessage\":\"\","
                 "\"alipayUid\":\"%s\",\"barCode\":\"%s\",\"ftoken\":\"ft%d%ld\"}}}", uid, code, seed, (long)time(NULL));
    else
        snprintf(result, sizeof result, "{\"result\":{\"extInfo\":{\"code\":2000,\"subCode\":\"Z6002\","
                 "\"subMessage\":\"用户取消\"}}}");
    finish(seed, 1000, "", "", result);
}

void dorvovik_stop_service(int seed, const char *appId, const char *serviceCode, const char *json,
                           response_cb process, response_cb finish)
{
    record("stop_service", appId, serviceCode, json);
    finish(seed, 1000, "", "", "{}");
}

void iotsdk_get_biztid(int seed, int mode, string_cb callback)
{
    callback(seed, device_id());
}
