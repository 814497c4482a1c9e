/* Stand-in for TransferScale.dll, the 辉宏 scale library that objtraffic_hh calls. SendDataToScale
 * gets a comma list of scale numbers; beside the library (the program's folder) scaleaddress.ini has
 * a section per number with IP, PORT, NAME and RESULT. It keeps the data file for each scale as
 * TransferScale_<ip>.txt (see scalestub.h) and sets that scale's RESULT to 0 (sent) in the ini, or
 * leaves it when the scale has no IP. Answers 0, or -1 when the data file can't be read. */
#include "scalestub.h"

/* Rewrites the ini with RESULT=0 in [section]. */
static void set_result(const char *path, const char *ini, const char *section)
{
    FILE *f = fopen(path, "wb");
    const char *line = ini;
    int in_section = 0;
    while (line && *line) {
        const char *end = strchr(line, '\n');
        size_t n = end ? (size_t)(end - line + 1) : strlen(line);
        if (line[0] == '[')
            in_section = strncmp(line + 1, section, strlen(section)) == 0 && line[strlen(section) + 1] == ']';
        if (in_section && strncasecmp(line, "RESULT=", 7) == 0)
            fputs("RESULT=0\r\n", f);
        else
            fwrite(line, 1, n, f);
        line = end ? end + 1 : NULL;
    }
    fclose(f);
}

int SendDataToScale(const char *ScaleNoList, int DataType, const char *DataFileName, int DataFormat)
{
    char path[1024], no[32], ip[64], keep[1024], kind[32];
    char *data, *ini;
    const char *p;
    size_t size;
    data = read_all(DataFileName, &size);
    if (!data) return -1;
    lib_file(path, sizeof path, "scaleaddress.ini");
    for (p = ScaleNoList; p && sscanf(p, "%31[^,]", no) == 1; p = strchr(p, ',') ? strchr(p, ',') + 1 : NULL) {
        ini = read_all(path, NULL);
        ini_get(ini ? ini : "", no, "IP", ip, sizeof ip);
        if (ip[0]) {
            snprintf(kind, sizeof kind, "%d.txt", DataType);
            keep_path(keep, sizeof keep, "TransferScale", ip, kind);
            write_all(keep, "wb", data, size);
            set_result(path, ini, no);
        }
        free(ini);
    }
    free(data);
    return 0;
}
