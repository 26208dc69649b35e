/* Stand-in for the handheld's remote API (mapped as rapi.dll). A device is not rebuilt: the session
   is a flag that CeRapiInit/CeRapiInitEx set (the device always answers) and CeRapiUninit clears;
   CeCreateProcess runs nothing, records the file and command line, and fills the process
   information. Structs as the 32-bit library lays them out (handles are 4 bytes). */
#include "win32stub.h"

#define RAPI_EVENT 0x7A000001u /* the init event CeRapiInitEx hands out */
static int session;
static uint32_t next_handle = 0x7A000010u, next_id = 100;
static uint16_t last_file[260], last_cmd[1024];

static void copy16(uint16_t *dst, const uint16_t *src, int max)
{
    int i = 0;
    for (; src && src[i] && i < max - 1; i++) dst[i] = src[i];
    dst[i] = 0;
}

int32_t CeRapiInit(void)
{
    if (session) return (int32_t)0x80041001; /* CERAPI_E_ALREADYINITIALIZED */
    session = 1;
    return 0;
}

/* RAPIINIT: +0 cbSize, +4 heRapiInit, +8 hrRapiInit. */
int32_t CeRapiInitEx(uint32_t *ri)
{
    int32_t hr = CeRapiInit();
    ri[1] = RAPI_EVENT; ri[2] = (uint32_t)hr;
    return hr;
}

/* The init event is signalled at once (WAIT_OBJECT_0); no other handle is waitable here. */
uint32_t WaitForSingleObject(void *h, uint32_t ms) { return (uintptr_t)h == RAPI_EVENT ? 0 : 0xFFFFFFFFu; }

int32_t CeRapiUninit(void)
{
    if (!session) return (int32_t)0x80004005; /* E_FAIL */
    session = 0;
    return 0;
}

/* PROCESS_INFORMATION: hProcess, hThread, dwProcessId, dwThreadId. */
int CeCreateProcess(const uint16_t *file, const uint16_t *cmd, void *psa, void *tsa, int inherit, uint32_t flags,
                    void *env, uint16_t *dir, void *si, uint32_t *pi)
{
    if (!session || !file) return 0;
    copy16(last_file, file, 260);
    copy16(last_cmd, cmd, 1024);
    if (pi) { pi[0] = next_handle++; pi[1] = next_handle++; pi[2] = next_id++; pi[3] = next_id++; }
    return 1;
}

/* The stand-in's own record, for tests: the last program started and its command line. */
int stub_rapi_last(uint16_t *file, uint16_t *cmd)
{
    copy16(file, last_file, 260);
    copy16(cmd, last_cmd, 1024);
    return session;
}
