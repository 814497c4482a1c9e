/* Stand-in for DB3API.dll, the 上海数衡 scale library that objtraffic_sh calls.
 * DB3DownloadPLUBatchSimple reads the define file's [DownloadDefine] "ip=PLU file" lines, keeps each
 * PLU file as DB3API_<ip>.txt (see scalestub.h) and writes "ip=0" (sent) or "ip=-1" (file not
 * found) lines to the result file. Answers the count of scales sent to. */
#include "scalestub.h"

int DB3DownloadPLUBatchSimple(const char *DownloadDefineFileName, const char *ResultDefineFileName)
{
    char ip[64], file[1024], keep[1024], line[128];
    char *define = read_all(DownloadDefineFileName, NULL), *p, *plu;
    size_t size;
    int sent = 0;
    if (!define || !(p = strstr(define, "[DownloadDefine]"))) { free(define); return -1; }
    write_all(ResultDefineFileName, "wb", "", 0);
    for (p = strchr(p, '\n'); p; p = strchr(p + 1, '\n')) {
        if (sscanf(p + 1, "%63[^=\r\n]=%1023[^\r\n]", ip, file) != 2) continue;
        plu = read_all(file, &size);
        if (plu) {
            keep_path(keep, sizeof keep, "DB3API", ip, "txt");
            write_all(keep, "wb", plu, size);
            free(plu);
            sent++;
        }
        snprintf(line, sizeof line, "%s=%d\r\n", ip, plu ? 0 : -1);
        write_all(ResultDefineFileName, "ab", line, strlen(line));
    }
    free(define);
    return sent;
}
