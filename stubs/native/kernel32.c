/*
 * Stand-in for the Windows kernel32 calls of CommTools' Win32Api (see README); Mono loads it as
 * libkernel32.so. CreateFile opens "\\.\X:" when X is one of the drives of the shell state
 * (shellstate.h), DeviceIoControl with IOCTL_STORAGE_EJECT_MEDIA (2967560) records the ejection
 * there under "ejected", and CloseHandle takes the handle back.
 */
#include <stdint.h>
#include "shellstate.h"

#define DRIVE_HANDLE 0x50000
#define INVALID_HANDLE ((intptr_t)-1)

intptr_t CreateFileW(const uint16_t *name, unsigned access, unsigned share, void *security,
                     unsigned disposition, unsigned flags, intptr_t template_file)
{
    char drives[64];
    (void)access, (void)share, (void)security, (void)disposition, (void)flags, (void)template_file;
    if (!name || name[0] != '\\' || name[1] != '\\' || name[2] != '.' || name[3] != '\\' ||
        name[4] < 'A' || name[4] > 'z' || name[5] != ':' || name[6] != 0)
        return INVALID_HANDLE;
    char letter = (char)(name[4] & ~0x20);
    if (!state_get("drives", drives, sizeof drives) || !strchr(drives, letter))
        return INVALID_HANDLE;
    return DRIVE_HANDLE + letter;
}

int DeviceIoControl(intptr_t device, unsigned code, void *in, unsigned in_size, void *out,
                    unsigned out_size, unsigned *returned, void *overlapped)
{
    char ejected[64] = "";
    (void)in, (void)in_size, (void)out, (void)out_size, (void)overlapped;
    if (returned)
        *returned = 0;
    if (device < DRIVE_HANDLE + 'A' || device > DRIVE_HANDLE + 'Z' || code != 2967560)
        return 0;
    state_get("ejected", ejected, sizeof ejected);
    size_t n = strlen(ejected);
    if (n + 1 < sizeof ejected) {
        ejected[n] = (char)(device - DRIVE_HANDLE);
        ejected[n + 1] = 0;
    }
    state_set("ejected", ejected);
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return handle >= DRIVE_HANDLE + 'A' && handle <= DRIVE_HANDLE + 'Z';
}
