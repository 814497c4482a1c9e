/* Stand-in for SXCOMDLL.dll, the 碧彩 scale library that objtraffic_bc calls. PLUTransferFunc reads,
 * beside the library (the program's folder), bizerbaconfig.ini ([CONFIG] SCALENUM, [1..n] NAME and
 * IP) and PLUIn.txt; it keeps PLUIn.txt for each scale as SXCOMDLL_<ip>.txt (see scalestub.h) and
 * writes one line per scale to TransferLog.txt there: "ip,name:传输完毕 n条", or "ip,name:文件不存在"
 * when PLUIn.txt can't be read. Answers the count of scales sent to. */
#include "scalestub.h"

int PLUTransferFunc(void)
{
    char path[1024], value[256], ip[64], name[128], keep[1024], section[16], line[512];
    char *ini, *plu;
    size_t size;
    int i, n, sent = 0;
    lib_file(path, sizeof path, "bizerbaconfig.ini");
    ini = read_all(path, NULL);
    if (!ini) return -1;
    lib_file(path, sizeof path, "PLUIn.txt");
    plu = read_all(path, &size);
    ini_get(ini, "CONFIG", "SCALENUM", value, sizeof value);
    n = atoi(value);
    lib_file(path, sizeof path, "TransferLog.txt");
    for (i = 1; i <= n; i++) {
        snprintf(section, sizeof section, "%d", i);
        ini_get(ini, section, "IP", ip, sizeof ip);
        ini_get(ini, section, "NAME", name, sizeof name);
        if (plu) {
            keep_path(keep, sizeof keep, "SXCOMDLL", ip, "txt");
            write_all(keep, "wb", plu, size);
            snprintf(line, sizeof line, "%s,%s:传输完毕 %d条\r\n", ip, name, count_lines(plu));
            sent++;
        } else
            snprintf(line, sizeof line, "%s,%s:文件不存在\r\n", ip, name);
        write_all(path, "ab", line, strlen(line));
    }
    free(plu);
    free(ini);
    return sent;
}
