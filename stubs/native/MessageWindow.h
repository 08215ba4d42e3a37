/* Stand-in for sending a window message to a Microsoft.WindowsCE.Forms.MessageWindow (what a Windows CE
   driver does with SendMessage on the Hwnd it was given). On Mono there is no Win32 window: the managed
   stand-in (stubs/WindowsCE/MessageWindow.cs) makes each Hwnd the address of a block whose first field is
   a function that runs that window's WndProc and returns Message.Result. Included by the device stand-ins. */
#ifndef MESSAGEWINDOW_H
#define MESSAGEWINDOW_H

#include <stdint.h>

typedef intptr_t (*MessageWindowProc)(void *hwnd, int32_t msg, intptr_t wParam, intptr_t lParam);

/* Runs the window's WndProc on the calling thread before it returns, as SendMessage does. */
static inline intptr_t SendToMessageWindow(void *hwnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
	if (hwnd == 0)
		return 0;
	return (*(MessageWindowProc *)hwnd)(hwnd, msg, wParam, lParam);
}

/* The Windows CE DLLs take and fill UTF-16 strings (the Compact Framework passes a string as a pointer to
   its UTF-16 characters). Copies text into such a buffer of `chars` characters, with its terminator. Where
   Mono marshals the string as CharSet.Ansi it passes a one-byte copy of `chars` + 1 bytes instead, so at
   most half the buffer is written. */
static inline void CopyToWideBuffer(uint16_t *buffer, uint32_t chars, const char *text)
{
	uint32_t n = 0;
	if (buffer == 0 || chars < 2)
		return;
	while (text[n] && n < chars / 2 - 1)
	{
		buffer[n] = (uint16_t)(unsigned char)text[n];
		n++;
	}
	buffer[n] = 0;
}

#endif
