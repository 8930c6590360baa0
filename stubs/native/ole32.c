/*
 * Stand-in for the Start screen's COM object that ole32's CoCreateInstance gives for CLSID
 * 7E5FE3D9-985F-4908-91F9-EE19F9FD1514 (see README); Mono loads it as libole32.so. The object
 * answers IUnknown and IAppVisibility, reading the Start screen and the app on the monitor from
 * the shell state of shellstate.h.
 */
#include <stdint.h>
#include "shellstate.h"

typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef int32_t HRESULT;
#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

static const GUID CLSID_AppVisibility = { 0x7E5FE3D9, 0x985F, 0x4908, { 0x91, 0xF9, 0xEE, 0x19, 0xF9, 0xFD, 0x15, 0x14 } };
static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
static const GUID IID_IAppVisibility = { 0x2246EA2D, 0xCAEA, 0x4444, { 0xA3, 0xC4, 0x6D, 0xE8, 0x27, 0xE4, 0x43, 0x13 } };

typedef struct AppVisibility AppVisibility;
typedef struct {
    HRESULT (*QueryInterface)(AppVisibility *self, const GUID *iid, void **out);
    uint32_t (*AddRef)(AppVisibility *self);
    uint32_t (*Release)(AppVisibility *self);
    HRESULT (*GetAppVisibilityOnMonitor)(AppVisibility *self, intptr_t monitor, int32_t *mode);
    HRESULT (*IsLauncherVisible)(AppVisibility *self, int32_t *visible);
} AppVisibilityVtbl;
struct AppVisibility { const AppVisibilityVtbl *vtbl; uint32_t refs; };

static int same_guid(const GUID *x, const GUID *y) { return memcmp(x, y, sizeof(GUID)) == 0; }

static HRESULT QueryInterface(AppVisibility *self, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    if (!same_guid(iid, &IID_IUnknown) && !same_guid(iid, &IID_IAppVisibility)) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    self->refs++;
    *out = self;
    return S_OK;
}

static uint32_t AddRef(AppVisibility *self) { return ++self->refs; }

static uint32_t Release(AppVisibility *self)
{
    uint32_t refs = --self->refs;
    if (refs == 0)
        free(self);
    return refs;
}

/* MAV_NO_APP_VISIBLE (1) or MAV_APP_VISIBLE (2) for the monitor. */
static HRESULT GetAppVisibilityOnMonitor(AppVisibility *self, intptr_t monitor, int32_t *mode)
{
    (void)self, (void)monitor;
    if (!mode)
        return E_POINTER;
    *mode = state_flag("app", 0) ? 2 : 1;
    return S_OK;
}

static HRESULT IsLauncherVisible(AppVisibility *self, int32_t *visible)
{
    (void)self;
    if (!visible)
        return E_POINTER;
    *visible = state_flag("start", 0);
    return S_OK;
}

static const AppVisibilityVtbl vtbl = { QueryInterface, AddRef, Release, GetAppVisibilityOnMonitor, IsLauncherVisible };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    (void)outer, (void)context;
    if (!out)
        return E_POINTER;
    *out = NULL;
    if (!same_guid(clsid, &CLSID_AppVisibility))
        return REGDB_E_CLASSNOTREG;
    AppVisibility *object = calloc(1, sizeof *object);
    object->vtbl = &vtbl;
    HRESULT hr = QueryInterface(object, iid, out);
    if (hr != S_OK)
        free(object);
    return hr;
}
