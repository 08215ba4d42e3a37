/* Shared by the native stand-ins for the Windows window calls (user32 GetWindowLong, coredll
   SendMessage). Under Mono the program's windows are X windows and a control's Handle is its X
   window id, so these calls are answered by the X server. libX11 is opened at run time (Mono's
   libgdiplus brings it), so the stand-ins build without X headers; the few Xlib types used are
   declared here with Xlib's layout. */
#ifndef X11WINDOW_H
#define X11WINDOW_H

#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>

typedef unsigned long XWindow;

typedef struct {
	int x, y, width, height, border_width, depth;
	void *visual;
	XWindow root;
	int class_, bit_gravity, win_gravity, backing_store;
	unsigned long backing_planes, backing_pixel;
	int save_under;
	unsigned long colormap;
	int map_installed, map_state;
	long all_event_masks, your_event_mask, do_not_propagate_mask;
	int override_redirect;
	void *screen;
} XWindowAttributesX;

typedef struct {
	int type;
	unsigned long serial;
	int send_event;
	void *display;
	XWindow window, root, subwindow;
	unsigned long time;
	int x, y, x_root, y_root;
	unsigned int state, button;
	int same_screen;
} XButtonEventX;

typedef union {
	int type;
	XButtonEventX xbutton;
	long pad[24];
} XEventX;

typedef int (*XErrorHandlerX)(void *display, void *error);

static struct {
	void *dpy;
	int (*GetWindowAttributes)(void *, XWindow, XWindowAttributesX *);
	int (*TranslateCoordinates)(void *, XWindow, XWindow, int, int, int *, int *, XWindow *);
	XWindow (*DefaultRootWindow)(void *);
	int (*SendEvent)(void *, XWindow, int, long, XEventX *);
	int (*Sync)(void *, int);
	XErrorHandlerX (*SetErrorHandler)(XErrorHandlerX);
} x11;

static pthread_mutex_t x11_lock = PTHREAD_MUTEX_INITIALIZER;
static XErrorHandlerX x11_previous_handler;
static int x11_error;

static int x11_note_error(void *display, void *error)
{
	(void)display; (void)error;
	x11_error = 1;
	return 0;
}

/* Takes the lock and opens this library's own connection to the X server ($DISPLAY) on first use.
   Returns 0 (lock released) when there is no X server. X errors, such as a window that no longer
   exists, set x11_error instead of ending the process until x11_end puts the program's own error
   handler back. */
static int x11_begin(void)
{
	pthread_mutex_lock(&x11_lock);
	if (x11.dpy == NULL) {
		void *lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
		void *(*open_display)(const char *) = lib ? (void *(*)(const char *))dlsym(lib, "XOpenDisplay") : NULL;
		if (open_display != NULL) {
			x11.GetWindowAttributes = (int (*)(void *, XWindow, XWindowAttributesX *))dlsym(lib, "XGetWindowAttributes");
			x11.TranslateCoordinates = (int (*)(void *, XWindow, XWindow, int, int, int *, int *, XWindow *))dlsym(lib, "XTranslateCoordinates");
			x11.DefaultRootWindow = (XWindow (*)(void *))dlsym(lib, "XDefaultRootWindow");
			x11.SendEvent = (int (*)(void *, XWindow, int, long, XEventX *))dlsym(lib, "XSendEvent");
			x11.Sync = (int (*)(void *, int))dlsym(lib, "XSync");
			x11.SetErrorHandler = (XErrorHandlerX (*)(XErrorHandlerX))dlsym(lib, "XSetErrorHandler");
			x11.dpy = open_display(NULL);
		}
		if (x11.dpy == NULL) {
			pthread_mutex_unlock(&x11_lock);
			return 0;
		}
	}
	x11_error = 0;
	x11_previous_handler = x11.SetErrorHandler(x11_note_error);
	return 1;
}

/* Waits until the server has handled (or refused) every request sent, then restores the error
   handler and releases the lock. Returns 1 when no X error occurred. */
static int x11_end(void)
{
	int ok;
	x11.Sync(x11.dpy, 0);
	x11.SetErrorHandler(x11_previous_handler);
	ok = !x11_error;
	pthread_mutex_unlock(&x11_lock);
	return ok;
}

#endif
