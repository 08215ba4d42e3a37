/* Stand-in for coredll.dll (the Windows CE system library): the calls that the tools' device and
   platform code makes (CylaLia.Tools.CF StartBarManager, DeviceInfo, PInvoke).
   - FindWindow, ShowWindow, EnableWindow: there is no Windows CE shell here, so no task bar window
     ("HHTaskBar") is found and hiding or showing it does nothing.
   - KernelIoControl(IOCTL_HAL_GET_DEVICEID): the device id of this machine, built from its host name,
     the same on every call.
   - SystemParametersInfoW(SPI_GETOEMINFO): the maker of this machine, from uname (no emulator).
   - SendMessage(WM_LBUTTONDOWN / WM_LBUTTONUP): a stylus tap on a control, sent to its X window. */
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <sys/utsname.h>
#include "../x11window.h"

typedef int BOOL;
#define TRUE 1
#define FALSE 0

/* --- Task bar --- */

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpClassName; (void)lpWindowName;
	return NULL;
}

BOOL ShowWindow(void *hWnd, int nCmdShow)
{
	(void)hWnd; (void)nCmdShow;
	return FALSE;
}

BOOL EnableWindow(void *hWnd, BOOL bEnable)
{
	(void)hWnd; (void)bEnable;
	return FALSE;
}

/* --- Device id --- */

#define IOCTL_HAL_GET_DEVICEID 0x01010054
#define PRESET_ID_BYTES 16
#define PLATFORM_ID_MAX 32

/* DEVICE_ID as the HAL returns it: the header, then the preset id and the platform id bytes. */
typedef struct {
	uint32_t dwSize;
	uint32_t dwPresetIDOffset;
	uint32_t dwPresetIDBytes;
	uint32_t dwPlatformIDOffset;
	uint32_t dwPlatformIDBytes;
} DEVICE_ID;

static uint64_t fnv1a64(const char *text, uint64_t hash)
{
	for (; *text; text++) {
		hash ^= (unsigned char)*text;
		hash *= 0x100000001b3ULL;
	}
	return hash;
}

/* The preset id is a 16-byte hash of the host name; the platform id is the host name itself (at most
   32 bytes). */
BOOL KernelIoControl(int dwIoControlCode, void *lpInBuf, int nInBufSize, unsigned char *lpOutBuf, int nOutBufSize, int *lpBytesReturned)
{
	char host[256] = "";
	DEVICE_ID id;
	uint64_t hash[2];
	size_t platform_bytes, needed;

	(void)lpInBuf; (void)nInBufSize;
	if (dwIoControlCode != IOCTL_HAL_GET_DEVICEID)
		return FALSE;

	gethostname(host, sizeof(host) - 1);
	platform_bytes = strlen(host) < PLATFORM_ID_MAX ? strlen(host) : PLATFORM_ID_MAX;
	needed = sizeof(DEVICE_ID) + PRESET_ID_BYTES + platform_bytes;
	if (lpBytesReturned != NULL)
		*lpBytesReturned = (int)needed;
	if (lpOutBuf == NULL || nOutBufSize < (int)needed)
		return FALSE;

	hash[0] = fnv1a64(host, 0xcbf29ce484222325ULL);
	hash[1] = fnv1a64(host, hash[0]);
	id.dwSize = (uint32_t)needed;
	id.dwPresetIDOffset = sizeof(DEVICE_ID);
	id.dwPresetIDBytes = PRESET_ID_BYTES;
	id.dwPlatformIDOffset = sizeof(DEVICE_ID) + PRESET_ID_BYTES;
	id.dwPlatformIDBytes = (uint32_t)platform_bytes;
	memcpy(lpOutBuf, &id, sizeof(id));
	memcpy(lpOutBuf + id.dwPresetIDOffset, hash, PRESET_ID_BYTES);
	memcpy(lpOutBuf + id.dwPlatformIDOffset, host, platform_bytes);
	return TRUE;
}

/* --- System parameters --- */

#define SPI_GETOEMINFO 0x102

/* Writes the OEM info ("<system> <machine>", e.g. "Linux x86_64") into the UTF-16 buffer of uiParam
   characters. Other queries fail (return 0). */
int SystemParametersInfoW(unsigned int uiAction, unsigned int uiParam, uint16_t *pvParam, unsigned int fWinIni)
{
	struct utsname name;
	char oem[sizeof(name.sysname) + sizeof(name.machine) + 2];
	size_t i, length;

	(void)fWinIni;
	if (uiAction != SPI_GETOEMINFO || pvParam == NULL || uiParam == 0 || uname(&name) != 0)
		return 0;
	strcpy(oem, name.sysname);
	strcat(oem, " ");
	strcat(oem, name.machine);
	length = strlen(oem);
	if (length > uiParam - 1)
		length = uiParam - 1;
	for (i = 0; i < length; i++)
		pvParam[i] = (unsigned char)oem[i];
	pvParam[length] = 0;
	return 1;
}

/* --- Messages --- */

#define WM_LBUTTONDOWN 0x0201
#define WM_LBUTTONUP 0x0202
#define ButtonPress 4
#define ButtonRelease 5
#define ButtonPressMask (1L << 2)
#define ButtonReleaseMask (1L << 3)
#define Button1Mask (1 << 8)

/* A left button press or release at the point in lParam (client coordinates) is sent to the control's
   X window, where Mono turns it into the same window message. Other messages are not delivered
   (return 0). */
intptr_t SendMessage(void *hWnd, int32_t nMsg, intptr_t wParam, intptr_t lParam)
{
	XEventX event;
	XWindow child;
	int press = nMsg == WM_LBUTTONDOWN;

	(void)wParam;
	if ((nMsg != WM_LBUTTONDOWN && nMsg != WM_LBUTTONUP) || hWnd == NULL || !x11_begin())
		return 0;
	memset(&event, 0, sizeof(event));
	event.xbutton.type = press ? ButtonPress : ButtonRelease;
	event.xbutton.display = x11.dpy;
	event.xbutton.window = (XWindow)hWnd;
	event.xbutton.root = x11.DefaultRootWindow(x11.dpy);
	event.xbutton.x = (int16_t)(lParam & 0xFFFF);
	event.xbutton.y = (int16_t)((lParam >> 16) & 0xFFFF);
	x11.TranslateCoordinates(x11.dpy, event.xbutton.window, event.xbutton.root, event.xbutton.x, event.xbutton.y,
		&event.xbutton.x_root, &event.xbutton.y_root, &child);
	event.xbutton.state = press ? 0 : Button1Mask;
	event.xbutton.button = 1;
	event.xbutton.same_screen = 1;
	x11.SendEvent(x11.dpy, event.xbutton.window, 0, press ? ButtonPressMask : ButtonReleaseMask, &event);
	x11_end();
	return 0;
}
