/* Stand-in for the 托利多 transfer library Transfereth.dll, and, built with -DLIBNAME='"Transfereth_Bcom"',
 * for BCOM's Transfereth_Bcom.dll (objtraffic_tld, objtraffic_bcom). Transfer_Ethernet gets a
 * transfer file whose first line is the scale's IP and second line the PLU file; it keeps the PLU
 * file as <LIBNAME>_<ip>.plu (see scalestub.h) and answers 0, or -1 when the transfer file names no
 * IP and -2 when the PLU file can't be read. */
#include "scalestub.h"

#ifndef LIBNAME
#define LIBNAME "Transfereth"
#endif

int Transfer_Ethernet(const char *szTrfout)
{
    char ip[64], plufile[1024], keep[1024];
    char *trf = read_all(szTrfout, NULL), *plu;
    size_t size;
    if (!trf || sscanf(trf, "%63[^\r\n]%*[\r\n]%1023[^\r\n]", ip, plufile) != 2) { free(trf); return -1; }
    free(trf);
    plu = read_all(plufile, &size);
    if (!plu) return -2;
    keep_path(keep, sizeof keep, LIBNAME, ip, "plu");
    write_all(keep, "wb", plu, size);
    free(plu);
    return 0;
}
