/* Stand-in for rtslabelscaleW.dll, the 容大 scale library that rtsdrvx calls (wide strings).
 * rtscaleConnect opens a connection to an address and gives its id; rtscaleDownLoadPLU appends each
 * pack of PLU JSON, as "pack<tab>json" lines in UTF-8, to rtslabelscaleW_<ip>.json (see
 * scalestub.h); rtscaleDisConnect closes it. Answers 0, or -1 for an empty address or unknown id. */
#include "scalestub.h"

#define MAX_CONN 64
static char g_addr[MAX_CONN][64];

static char *wide(const unsigned short *text)
{
    size_t n = 0;
    while (text && text[n]) n++;
    return utf16_to_utf8((const char *)text, n * 2);
}

int rtscaleConnect(const unsigned short *Addr, int BaudRate, int *connid)
{
    char *addr = wide(Addr);
    int i;
    for (i = 0; addr[0] && i < MAX_CONN; i++)
        if (g_addr[i][0] == 0) {
            snprintf(g_addr[i], sizeof g_addr[i], "%s", addr);
            *connid = i + 1;
            free(addr);
            return 0;
        }
    free(addr);
    return -1;
}

int rtscaleDisConnect(int connid)
{
    if (connid <= 0 || connid > MAX_CONN || !g_addr[connid - 1][0]) return -1;
    g_addr[connid - 1][0] = 0;
    return 0;
}

int rtscaleDownLoadPLU(int connid, const unsigned short *PluJson, int ipack)
{
    char keep[1024], head[16];
    char *json;
    if (connid <= 0 || connid > MAX_CONN || !g_addr[connid - 1][0]) return -1;
    json = wide(PluJson);
    keep_path(keep, sizeof keep, "rtslabelscaleW", g_addr[connid - 1], "json");
    snprintf(head, sizeof head, "%d\t", ipack);
    write_all(keep, "ab", head, strlen(head));
    write_all(keep, "ab", json, strlen(json));
    write_all(keep, "ab", "\n", 1);
    free(json);
    return 0;
}
