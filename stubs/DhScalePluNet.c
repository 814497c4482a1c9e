/* Stand-in for DhScalePluNet.dll, the 大华 (also 友声, 凯士) PLU library that objtraffic_dh calls.
 * dhSendPluDefault reads, from the working folder, dhpluversion.ini ("PLU_VERSION<tab>n"),
 * dhplupathname.ini ("_PLU_PATH_<tab>file") and dhip.ini ("ip<tab>type" lines); it keeps the PLU
 * file for each IP as DhScalePluNet_<ip>.plu (see scalestub.h) and writes "ip<tab>0" lines to
 * Return.txt. Answers 0, or the library's codes: -12 no version, -13 no path, -14 no PLU file,
 * -15 empty PLU file, -7 no IP. */
#include "scalestub.h"

int dhSendPluDefault(void)
{
    char version[16], plufile[1024], keep[1024], ip[64];
    char *ini, *plu, *ips, *line;
    size_t size;
    FILE *ret;
    ini = read_all("dhpluversion.ini", NULL);
    if (!ini || sscanf(ini, "PLU_VERSION\t%15s", version) != 1) { free(ini); return -12; }
    free(ini);
    ini = read_all("dhplupathname.ini", NULL);
    if (!ini || sscanf(ini, "_PLU_PATH_\t%1023[^\r\n]", plufile) != 1) { free(ini); return -13; }
    free(ini);
    plu = read_all(plufile, &size);
    if (!plu) return -14;
    if (size == 0) { free(plu); return -15; }
    ips = read_all("dhip.ini", NULL);
    if (!ips || sscanf(ips, "%63[^\t\r\n]", ip) != 1) { free(ips); free(plu); return -7; }
    ret = fopen("Return.txt", "w");
    for (line = ips; line && sscanf(line, "%63[^\t\r\n]", ip) == 1; line = strchr(line, '\n') ? strchr(line, '\n') + 1 : NULL) {
        keep_path(keep, sizeof keep, "DhScalePluNet", ip, "plu");
        write_all(keep, "wb", plu, size);
        fprintf(ret, "%s\t0\r\n", ip);
    }
    fclose(ret);
    free(ips);
    free(plu);
    return 0;
}
