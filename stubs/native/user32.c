/*
 * Stand-in for the Windows user32 calls of CommTools' Win32Api (see README); Mono loads it as
 * libuser32.so. The taskbar, the Start screen and the app on the monitor live in the shell state
 * of shellstate.h: sending the taskbar WM_SYSCOMMAND 61744 toggles the Start screen, and
 * WM_COMMAND 419 then 416 leave the app for the desktop. Device notifications are registered per
 * window and handed back as handles.
 */
#include <stdint.h>
#include "shellstate.h"

#define TASKBAR ((intptr_t)0x10010)
#define FOREGROUND ((intptr_t)0x20020)
#define MONITOR ((intptr_t)0x30030)
#define WM_COMMAND 0x0111
#define WM_SYSCOMMAND 0x0112

/* Compares a UTF-16 string with an ASCII one. */
static int wide_equals(const uint16_t *wide, const char *text)
{
    if (!wide)
        return 0;
    while (*text && *wide == (uint16_t)*text)
        wide++, text++;
    return *wide == 0 && *text == 0;
}

intptr_t FindWindowW(const uint16_t *class_name, const uint16_t *window_name)
{
    (void)window_name;
    return wide_equals(class_name, "Shell_TrayWnd") && state_flag("shell", 1) ? TASKBAR : 0;
}

intptr_t SendMessageW(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    (void)lparam;
    if (hwnd != TASKBAR)
        return 0;
    if (msg == WM_SYSCOMMAND && wparam == 61744)
        state_set("start", state_flag("start", 0) ? "0" : "1");
    else if (msg == WM_COMMAND && wparam == 419)
        state_set("leaving", "1");
    else if (msg == WM_COMMAND && wparam == 416 && state_flag("leaving", 0)) {
        state_set("leaving", "0");
        state_set("app", "0");
    }
    return 0;
}

intptr_t GetForegroundWindow(void)
{
    return FOREGROUND;
}

/* Flags 0 (MONITOR_DEFAULTTONULL) finds no monitor for no window; the others give the primary one. */
intptr_t MonitorFromWindow(intptr_t hwnd, unsigned flags)
{
    return hwnd == 0 && flags == 0 ? 0 : MONITOR;
}

#define MAX_NOTIFICATIONS 64
static intptr_t notifications[MAX_NOTIFICATIONS];
static intptr_t next_notification = 0x40040;

/* The filter must be a DEV_BROADCAST_DEVICEINTERFACE (its size, then device type 5). */
intptr_t RegisterDeviceNotificationW(intptr_t recipient, const int32_t *filter, unsigned flags)
{
    if (recipient == 0 || !filter || filter[0] < 32 || filter[1] != 5 || flags != 0)
        return 0;
    for (int i = 0; i < MAX_NOTIFICATIONS; i++) {
        if (!notifications[i])
            return notifications[i] = next_notification++;
    }
    return 0;
}

int UnregisterDeviceNotification(intptr_t handle)
{
    for (int i = 0; handle && i < MAX_NOTIFICATIONS; i++) {
        if (notifications[i] == handle) {
            notifications[i] = 0;
            return 1;
        }
    }
    return 0;
}
