/* Stand-in for AclasSDK66.dll, the 顶尖 LINK66/LINK32 scale SDK that w_link66 calls.
 * AclasSDK_GetDevicesInfo answers the device at an address (host-order IPv4) with its protocol and
 * port; AclasSDK_ExecTaskA runs a download of a tab-separated file with a header line: it keeps the
 * file as AclasSDK66_<ip>.<data type>.txt (see scalestub.h), reports progress (code 1) for each row
 * and then success (code 0), or terminate (code 2) when the file can't be read, to the caller's
 * callback, and gives a task handle. The task is done when ExecTaskA returns. */
#include "scalestub.h"
#include <stdint.h>

#pragma pack(push, 1)
typedef struct {
    uint32_t ProtocolType, Addr, Port;
    uint8_t Name[16];
    uint32_t ID, Version;
    uint8_t Country, DepartmentID, KeyType;
    uint64_t PrinterDot;
    int64_t PrnStartDate;
    uint32_t LabelPage, PrinterNo;
    uint16_t PLUStorage, HotKeyCount, NutritionStorage, DiscountStorage, Note1Storage, Note2Storage, Note3Storage, Note4Storage;
    uint8_t FirmwareVersion[12], DefaultProtocol, LFCodeLen, DeviceId[4], StockId[4], Adjunct[155];
} TASSDKDeviceInfo;
#pragma pack(pop)

typedef void (*TASSDKOnProgressEvent)(uint32_t nErrorCode, uint32_t Index, uint32_t Total, void *lpUserData);

static int g_initialized, g_tasks, g_last_error;

int AclasSDK_Initialize(void *Adjuct) { g_initialized = 1; return 1; }
void AclasSDK_Finalize(void) { g_initialized = 0; }
int AclasSDK_GetLastTaskError(void) { return g_last_error; }
void AclasSDK_WaitForTask(void *TaskHandle) { }
void AclasSDK_StopTask(void *TaskHandle) { }

int AclasSDK_GetDevicesInfo(uint32_t Addr, uint32_t Port, uint32_t ProtocolType, TASSDKDeviceInfo *DeviceInfo)
{
    if (!g_initialized || Addr == 0) return 0;
    memset(DeviceInfo, 0, sizeof *DeviceInfo);
    DeviceInfo->ProtocolType = ProtocolType ? ProtocolType : 2;
    DeviceInfo->Addr = Addr;
    DeviceInfo->Port = Port ? Port : 5002;
    memcpy(DeviceInfo->Name, "LINK66", 6);
    DeviceInfo->LFCodeLen = 6;
    return 1;
}

void *AclasSDK_ExecTaskA(uint32_t Addr, uint32_t Port, uint32_t ProtocolType, uint32_t ProcType, uint32_t DataType,
                         const char *FileName, TASSDKOnProgressEvent OnProgress, void *lpUserData)
{
    char ip[32], keep[1024], kind[32];
    size_t size;
    char *data = read_all(FileName, &size);
    uint32_t i, total;
    snprintf(ip, sizeof ip, "%u.%u.%u.%u", Addr >> 24, (Addr >> 16) & 255, (Addr >> 8) & 255, Addr & 255);
    if (!data) {
        g_last_error = 2;
        if (OnProgress) OnProgress(2, 0, 0, lpUserData);
        return (void *)(intptr_t)++g_tasks;
    }
    snprintf(kind, sizeof kind, "%04u.txt", DataType);
    keep_path(keep, sizeof keep, "AclasSDK66", ip, kind);
    write_all(keep, "wb", data, size);
    total = count_lines(data) > 0 ? count_lines(data) - 1 : 0;
    for (i = 1; i <= total && OnProgress; i++) OnProgress(1, i, total, lpUserData);
    g_last_error = 0;
    if (OnProgress) OnProgress(0, total, total, lpUserData);
    free(data);
    return (void *)(intptr_t)++g_tasks;
}
