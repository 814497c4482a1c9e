/* Stand-in for FBx.dll, the 太航FBX scale library that objtraffic_thfbx calls. DownAllPLU gets the
 * scale's address and the PLU file by reference; it keeps the file as FBx_<ip>.txt (see
 * scalestub.h) and answers the count of PLU lines, or -5 (file not found). */
#include "scalestub.h"

int DownAllPLU(void *apphandle, int chenhao, char **addr, char **FileName, int ComStyle, char Flag, int sm, int iFB)
{
    char keep[1024];
    size_t size;
    char *plu = read_all(*FileName, &size);
    int n;
    if (!plu) return -5;
    keep_path(keep, sizeof keep, "FBx", *addr, "txt");
    write_all(keep, "wb", plu, size);
    n = count_lines(plu);
    free(plu);
    return n;
}
