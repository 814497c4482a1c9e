/* Stand-in for Dibalscop.dll, the 迪宝 scale library that objtraffic_db calls. DataSend2 reads, beside
 * the library (the program's folder), dibalscopScales.ini and dibalscopItems.txt, both UTF-16:
 * [CONFIG] scales=n and [scale01..] IpAddress, logsPath. It keeps the items for each scale as
 * Dibalscop_<ip>.txt in UTF-8 (see scalestub.h) and writes the scale's log at logsPath: "Items sent
 * to ip: n", or "Client socket couldn't find ip" when the scale has no address. Answers "n/m sent". */
#include "scalestub.h"

char *DataSend2(void)
{
    char path[1024], value[1024], ip[64], logs[1024], keep[1024], section[16], line[256];
    char *raw, *ini, *items = NULL;
    size_t size;
    int i, n, sent = 0;
    lib_file(path, sizeof path, "dibalscopScales.ini");
    raw = read_all(path, &size);
    if (!raw) return strdup("0/0 sent");
    ini = utf16_to_utf8(raw, size);
    free(raw);
    lib_file(path, sizeof path, "dibalscopItems.txt");
    raw = read_all(path, &size);
    if (raw) { items = utf16_to_utf8(raw, size); free(raw); }
    ini_get(ini, "CONFIG", "scales", value, sizeof value);
    n = atoi(value);
    for (i = 1; i <= n; i++) {
        snprintf(section, sizeof section, "scale%02d", i);
        ini_get(ini, section, "IpAddress", ip, sizeof ip);
        ini_get(ini, section, "logsPath", logs, sizeof logs);
        if (ip[0] && items) {
            keep_path(keep, sizeof keep, "Dibalscop", ip, "txt");
            write_all(keep, "wb", items, strlen(items));
            snprintf(line, sizeof line, "Items sent to %s: %d\r\n", ip, count_lines(items));
            sent++;
        } else
            snprintf(line, sizeof line, "Client socket couldn't find %s\r\n", ip);
        write_all(logs, "wb", line, strlen(line));
    }
    free(items);
    free(ini);
    snprintf(line, sizeof line, "%d/%d sent", sent, n);
    return strdup(line);
}
