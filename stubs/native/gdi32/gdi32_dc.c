/* Stand-in for the gdi32.dll calls that Mono's own gdi32 (libgdiplus, which has BitBlt) lacks and the
   Renvaren drawing code makes on its desktop path: CreateCompatibleDC, GetDeviceCaps, DeleteDC (the
   screen DPI query of GraphicsEx.CurrentDpi). A memory DC is a libgdiplus graphics on a 1x1 bitmap,
   like the HDC that Mono's Graphics.GetHdc hands out, so libgdiplus' BitBlt takes it too; its DPI is
   the one Mono's System.Drawing draws with. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

typedef int BOOL;

#define LOGPIXELSX 88
#define LOGPIXELSY 90
#define PixelFormat32bppRGB 0x00022009

typedef struct {
	uint32_t GdiplusVersion;
	void *DebugEventCallback;
	BOOL SuppressBackgroundThread;
	BOOL SuppressExternalCodecs;
} GdiplusStartupInput;

static struct {
	int *initialized;
	int (*Startup)(uintptr_t *, const GdiplusStartupInput *, void *);
	int (*CreateBitmapFromScan0)(int, int, int, int, unsigned char *, void **);
	int (*GetImageGraphicsContext)(void *, void **);
	int (*GetDpiX)(void *, float *);
	int (*GetDpiY)(void *, float *);
	int (*DeleteGraphics)(void *);
	int (*DisposeImage)(void *);
} gdip;

/* The memory DCs made here, each with the bitmap it draws on. */
typedef struct MemoryDC {
	void *graphics;
	void *bitmap;
	struct MemoryDC *next;
} MemoryDC;

static MemoryDC *memory_dcs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int gdip_open(void)
{
	if (gdip.GetDpiX == NULL) {
		void *lib = dlopen("libgdiplus.so.0", RTLD_NOW);
		if (lib == NULL)
			return 0;
		gdip.initialized = (int *)dlsym(lib, "gdiplusInitialized");
		gdip.Startup = (int (*)(uintptr_t *, const GdiplusStartupInput *, void *))dlsym(lib, "GdiplusStartup");
		gdip.CreateBitmapFromScan0 = (int (*)(int, int, int, int, unsigned char *, void **))dlsym(lib, "GdipCreateBitmapFromScan0");
		gdip.GetImageGraphicsContext = (int (*)(void *, void **))dlsym(lib, "GdipGetImageGraphicsContext");
		gdip.DeleteGraphics = (int (*)(void *))dlsym(lib, "GdipDeleteGraphics");
		gdip.DisposeImage = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
		gdip.GetDpiY = (int (*)(void *, float *))dlsym(lib, "GdipGetDpiY");
		gdip.GetDpiX = (int (*)(void *, float *))dlsym(lib, "GdipGetDpiX");
	}
	if (gdip.initialized != NULL && !*gdip.initialized) {
		GdiplusStartupInput input = { 1, NULL, 0, 0 };
		uintptr_t token;
		gdip.Startup(&token, &input, NULL);
	}
	return gdip.GetDpiX != NULL;
}

/* hdc is the screen (or NULL): every libgdiplus surface is 32 bits per pixel, so the new DC is. */
void *CreateCompatibleDC(void *hdc)
{
	MemoryDC *dc;
	(void)hdc;

	pthread_mutex_lock(&lock);
	dc = gdip_open() ? calloc(1, sizeof(MemoryDC)) : NULL;
	if (dc != NULL) {
		if (gdip.CreateBitmapFromScan0(1, 1, 4, PixelFormat32bppRGB, NULL, &dc->bitmap) != 0
			|| gdip.GetImageGraphicsContext(dc->bitmap, &dc->graphics) != 0) {
			if (dc->bitmap != NULL)
				gdip.DisposeImage(dc->bitmap);
			free(dc);
			dc = NULL;
		} else {
			dc->next = memory_dcs;
			memory_dcs = dc;
		}
	}
	pthread_mutex_unlock(&lock);
	return dc != NULL ? dc->graphics : NULL;
}

BOOL DeleteDC(void *hdc)
{
	MemoryDC **link, *dc = NULL;

	pthread_mutex_lock(&lock);
	for (link = &memory_dcs; *link != NULL; link = &(*link)->next) {
		if ((*link)->graphics == hdc) {
			dc = *link;
			*link = dc->next;
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	if (dc == NULL)
		return 0;
	gdip.DeleteGraphics(dc->graphics);
	gdip.DisposeImage(dc->bitmap);
	free(dc);
	return 1;
}

/* Logical pixels per inch of the DC (LOGPIXELSX, LOGPIXELSY); other capabilities are not known here
   and give 0. */
int GetDeviceCaps(void *hdc, int nIndex)
{
	float dpi = 0;
	int ready;

	pthread_mutex_lock(&lock);
	ready = gdip_open();
	pthread_mutex_unlock(&lock);
	if (hdc == NULL || !ready)
		return 0;
	if (nIndex == LOGPIXELSX)
		gdip.GetDpiX(hdc, &dpi);
	else if (nIndex == LOGPIXELSY)
		gdip.GetDpiY(hdc, &dpi);
	return (int)(dpi + 0.5f);
}
