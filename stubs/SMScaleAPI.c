/* Stand-in for SMScaleAPI.dll, the DIGI scale library that DigiTraffic's DllCall imports.
 * Built with gcc into libSMScaleAPI.so. It keeps what each scale is sent in text files
 * SMScale_<ip>.<kind> in $SMSCALEAPI_DIR (or the working folder): one line per PLU, department or
 * main group. Sends answer 6 (acknowledged), reads of sales records answer 226 (no data), and
 * ReadScaleData gives the count of PLUs the scale holds. The structs follow DllCall.cs. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct { int TwsFontSize; char TxtValue[48]; } TextField;
typedef struct { char ItemCode[10]; int BarCodeType; int BarRightData; } EANData;
typedef struct {
    int PLUNo, WeightUnit, UPriceOverride, UPrice, LabelFormat1, BarFormat, EANFlags;
    EANData EAN_Data;
    int MG, SBDate, UBDate;
    TextField SPMessage[2], Ingredient[2], Commodity[2];
} PluFIle;
typedef struct { int RecordNo; char Name[24]; } DeptFile;
typedef struct { int RecordNo; int LnDeptNo; char Name[24]; } MGFile;
typedef struct { int Number_Plu; } ScaleDataFile;
#pragma pack(pop)

#define MAX_HANDLES 64
static char g_ip[MAX_HANDLES][64];

static void path_of(int handle, const char *kind, char *out, size_t len)
{
    const char *dir = getenv("SMSCALEAPI_DIR");
    snprintf(out, len, "%s/SMScale_%s.%s", dir && *dir ? dir : ".", g_ip[handle - 1], kind);
}

static int valid(int handle)
{
    return handle > 0 && handle <= MAX_HANDLES && g_ip[handle - 1][0] != 0;
}

static int append(int handle, const char *kind, const char *line)
{
    char path[512];
    FILE *f;
    if (!valid(handle)) return -1;
    path_of(handle, kind, path, sizeof path);
    f = fopen(path, "a");
    if (!f) return -1;
    fputs(line, f);
    fclose(f);
    return 6;
}

static int remove_kind(int handle, const char *kind)
{
    char path[512];
    if (!valid(handle)) return -1;
    path_of(handle, kind, path, sizeof path);
    remove(path);
    return 0;
}

int Connect(const char *ip, int port)
{
    int i;
    if (ip == NULL || *ip == 0 || port <= 0) return 0;
    for (i = 0; i < MAX_HANDLES; i++)
        if (g_ip[i][0] == 0) { snprintf(g_ip[i], sizeof g_ip[i], "%s", ip); return i + 1; }
    return 0;
}

int Disconnect(int handle)
{
    if (!valid(handle)) return -1;
    g_ip[handle - 1][0] = 0;
    return 0;
}

int SendLabelPLU(int handle, PluFIle *plu)
{
    char line[256];
    snprintf(line, sizeof line, "%d,%d,%d,%d,%d,%d,%.10s,%.48s\n", plu->PLUNo, plu->UPrice, plu->WeightUnit,
             plu->MG, plu->UBDate, plu->LabelFormat1, plu->EAN_Data.ItemCode, plu->Commodity[0].TxtValue);
    return append(handle, "plu", line);
}

int SendDepartment(int handle, DeptFile *dept)
{
    char line[64];
    snprintf(line, sizeof line, "%d,%.24s\n", dept->RecordNo, dept->Name);
    return append(handle, "dept", line);
}

int SendMainGroup(int handle, MGFile *mg)
{
    char line[80];
    snprintf(line, sizeof line, "%d,%d,%.24s\n", mg->RecordNo, mg->LnDeptNo, mg->Name);
    return append(handle, "mg", line);
}

int DelAllPlus(int handle) { return remove_kind(handle, "plu"); }
int DelAllDepts(int handle) { return remove_kind(handle, "dept"); }
int DelAllMGs(int handle) { return remove_kind(handle, "mg"); }
int DelPSKFile(int handle) { return valid(handle) ? 0 : -1; }
int SyncDateTime(int handle) { return valid(handle) ? 0 : -1; }

int ReadPLUTTLTrans(int handle, int no, void *item) { return valid(handle) ? 226 : 224; }
int ReadReceiptDetail(int handle, int no, void *item) { return valid(handle) ? 226 : 224; }
int ReadReceiptTotal(int handle, int no, void *item) { return valid(handle) ? 226 : 224; }
int ReadStock(int handle, int no, void *item) { return valid(handle) ? 226 : 224; }
int DelPLUTTLTrans(int handle, int no) { return valid(handle) ? 0 : -1; }
int DelReceiptDetailRD(int handle, int no) { return valid(handle) ? 0 : -1; }
int DelReceiptTotalRD(int handle, int no) { return valid(handle) ? 0 : -1; }
int DelStockRD(int handle, int no) { return valid(handle) ? 0 : -1; }

int ReadScaleData(int handle, int no, ScaleDataFile *item)
{
    char path[512];
    int c;
    FILE *f;
    if (!valid(handle)) return 224;
    path_of(handle, "plu", path, sizeof path);
    item->Number_Plu = 0;
    f = fopen(path, "r");
    if (!f) return 0;
    while ((c = fgetc(f)) != EOF)
        if (c == '\n') item->Number_Plu++;
    fclose(f);
    return 0;
}
