/* Stand-in for the IDKit engine library (IDKit64.dll), not Fenlaza's code: it reports this machine's hardware id
   and refuses every licence, so the engine's licence check stays in force. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

enum { Ok = 0, BadParam = 1101, BadLicense = 1129 };

int IEngine_InitModule(void) { return BadLicense; }
int IEngine_InitClient(const char *connection) { (void)connection; return BadLicense; }
int IEngine_InitWithLicense(const unsigned char *license, int length) { (void)license; (void)length; return BadLicense; }

/* 64-bit FNV-1a of the machine id (or host name), as 16 hex digits. */
int IEngine_GetHardwareId(char *hwId, int *length)
{
    char id[256] = "", hex[17];
    unsigned long long h = 14695981039346656037ULL;
    FILE *f = fopen("/etc/machine-id", "r");
    if (f == NULL) f = fopen("/var/lib/dbus/machine-id", "r");
    if (f == NULL || fgets(id, sizeof id, f) == NULL) gethostname(id, sizeof id - 1);
    if (f != NULL) fclose(f);
    for (const char *p = id; *p && *p != '\n'; p++) h = (h ^ (unsigned char)*p) * 1099511628211ULL;
    snprintf(hex, sizeof hex, "%016llX", h);
    if (length == NULL) return BadParam;
    if (hwId != NULL)
    {
        if (*length < 16) return BadParam;
        memcpy(hwId, hex, 16);
    }
    *length = 16;
    return Ok;
}

const char *IEngine_GetErrorMsg(int code)
{
    switch (code)
    {
    case Ok: return "No error.";
    case BadParam: return "Invalid parameter.";
    case 1116: return "Module is not initialized.";
    case 1122: return "Unspecified error.";
    case 1124: return "Internal error.";
    case BadLicense: return "Invalid license.";
    case 1130: return "License has expired.";
    case 1131: return "Missing DLL library.";
    default: return "Unknown error.";
    }
}
