/* Stand-in for BCOM's Transfereth_Bcom.dll (objtraffic_bcom): the 托利多 stand-in Transfereth.c under
 * this library's name, so what a BCOM scale is sent is kept as Transfereth_Bcom_<ip>.plu. */
#define LIBNAME "Transfereth_Bcom"
#include "Transfereth.c"
