/*
 * Stand-in for the Windows DLLs that the host provides (uxtheme, user32, ole32): only the
 * functions the band and its library call. Built into libuxtheme.so, libuser32.so and
 * libole32.so beside the assemblies, where Mono finds them for "uxtheme", "user32.dll" and
 * "ole32.dll". There are no other windows to message here, so messages are delivered nowhere;
 * the GUID helpers do their real work through the IStream they are given.
 */
#include <stdint.h>
#include <stddef.h>

typedef int32_t HRESULT;
#define S_OK 0
#define STG_E_READFAULT ((HRESULT)0x8003001E)

typedef struct IStream IStream;
typedef struct
{
	HRESULT (*QueryInterface)(IStream *, const void *, void **);
	uint32_t (*AddRef)(IStream *);
	uint32_t (*Release)(IStream *);
	HRESULT (*Read)(IStream *, void *, uint32_t, uint32_t *);
	HRESULT (*Write)(IStream *, const void *, uint32_t, uint32_t *);
} IStreamVtbl;
struct IStream
{
	const IStreamVtbl *lpVtbl;
};

/* uxtheme: there is no theme, so the parent's background is left as it is. */
HRESULT DrawThemeParentBackground(void *hwnd, void *hdc, const void *prc)
{
	return S_OK;
}

/* user32: no window of another program exists here, so nothing is found or delivered. */
intptr_t SendMessage(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
	return 0;
}

int32_t PostMessage(void *hwnd, uint32_t msg, uintptr_t wParam, intptr_t lParam)
{
	return 0;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return NULL;
}

/* ole32: a GUID is its 16 bytes on the stream. */
HRESULT WriteClassStm(IStream *stm, const uint8_t *clsid)
{
	uint32_t written = 0;
	HRESULT hr = stm->lpVtbl->Write(stm, clsid, 16, &written);
	return hr;
}

HRESULT ReadClassStm(IStream *stm, uint8_t *clsid)
{
	uint32_t read = 0;
	HRESULT hr = stm->lpVtbl->Read(stm, clsid, 16, &read);
	if (hr == S_OK && read != 16)
		hr = STG_E_READFAULT;
	return hr;
}
