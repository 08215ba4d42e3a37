/* Stand-in for user32.dll (the Windows desktop window manager): GetWindowLong, which the Renvaren
   touch panel calls on its desktop path to see whether a child window is visible. Only the
   WS_VISIBLE bit of GWL_STYLE is reported: it is set when the X window is mapped, which Mono does
   exactly when the control itself is visible (IsUnviewable, mapped under a hidden parent, counts as
   visible, as WS_VISIBLE does). */
#include "../x11window.h"

#define GWL_STYLE (-16)
#define WS_VISIBLE 0x10000000
#define IsUnmapped 0

int GetWindowLong(void *hWnd, int nIndex)
{
	XWindowAttributesX attributes;
	int style = 0;

	if (nIndex != GWL_STYLE || hWnd == NULL || !x11_begin())
		return 0;
	if (x11.GetWindowAttributes(x11.dpy, (XWindow)hWnd, &attributes) && attributes.map_state != IsUnmapped)
		style |= WS_VISIBLE;
	if (!x11_end())
		return 0;
	return style;
}
