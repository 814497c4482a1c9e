/* Stand-in for scsdll.dll, the 石田 scale library that objtraffic_st calls. scSendPluAstra keeps the
 * PLU text as scsdll_<ip>.plu (see scalestub.h) and, as the library does, writes the scale's log
 * SCS_<ip>_<yyyyMMdd>.log in the working folder: "Send PLU OK: n records", or "Send PLU failed: ..."
 * when there is no port. Answers the count of records, or -1. */
#include "scalestub.h"
#include <time.h>

double scSendPluAstra(const char *PluData, const char *IpAddress, double PortNo, int showWindow)
{
    char keep[1024], log[256], line[256], day[16];
    time_t now = time(NULL);
    int n = count_lines(PluData);
    strftime(day, sizeof day, "%Y%m%d", localtime(&now));
    snprintf(log, sizeof log, "SCS_%s_%s.log", IpAddress, day);
    if (PortNo <= 0) {
        snprintf(line, sizeof line, " Send PLU failed: no port for %s\r\n", IpAddress);
        write_all(log, "ab", line, strlen(line));
        return -1;
    }
    keep_path(keep, sizeof keep, "scsdll", IpAddress, "plu");
    write_all(keep, "wb", PluData, strlen(PluData));
    snprintf(line, sizeof line, "%s:%.0f Send PLU OK: %d records\r\n", IpAddress, PortNo, n);
    write_all(log, "ab", line, strlen(line));
    return n;
}
