/* Stand-in for At570CamLib.dll, the camera of the AT570 terminal (wrapped by 001_AT570CamLibNET
   AT570CamLib). Only the calls opening and a capture reach: opening loads the camera, a capture writes a
   blank (white) image at the default capture resolution (320x240), as a BMP file in $TMPDIR (or /tmp), and
   AT570_CAM_GetCaptureName gives its name. Status changes, and the end of each capture, go to the window
   given to AT570_CAM_OpenEx as its message, with the camera status in WParam. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "../MessageWindow.h"

#define ERROR_ALREADY_LOADED   33026
#define ERROR_ALREADY_UNLOADED 33027
#define ERROR_NOT_LOADED       33031
#define ERROR_BUFFER_SIZE      33033
#define ERROR_CAPTURE          33034

#define CAMERA_OFF    0
#define CAMERA_LOADED 1

#define CAPTURE_WIDTH  320
#define CAPTURE_HEIGHT 240

static void *window;
static uint32_t message;
static uint32_t status = CAMERA_OFF;
static int32_t lastError;
static unsigned captures;
static char captureName[4096];

static void Notify(void)
{
	SendToMessageWindow(window, (int32_t)message, (intptr_t)status, 0);
}

static void Put32(unsigned char *p, uint32_t v)
{
	p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

/* A 24-bit BMP, every pixel white. */
static int WriteBlankImage(const char *path, int width, int height)
{
	unsigned char header[54] = { 'B', 'M' };
	uint32_t row = (uint32_t)(width * 3 + 3) & ~3u;
	unsigned char *line = malloc(row);
	FILE *f = fopen(path, "wb");
	int ok = f != 0 && line != 0;
	if (ok)
	{
		Put32(header + 2, 54 + row * height);
		Put32(header + 10, 54);
		Put32(header + 14, 40);
		Put32(header + 18, (uint32_t)width);
		Put32(header + 22, (uint32_t)height);
		header[26] = 1;
		header[28] = 24;
		Put32(header + 34, row * height);
		memset(line, 0xFF, row);
		ok = fwrite(header, sizeof header, 1, f) == 1;
		for (int y = 0; ok && y < height; y++)
			ok = fwrite(line, row, 1, f) == 1;
	}
	if (f != 0 && fclose(f) != 0)
		ok = 0;
	free(line);
	return ok;
}

int AT570_CAM_OpenEx(void *hWndMain, uint32_t messageId, void *hWndView)
{
	if (status != CAMERA_OFF)
	{
		lastError = ERROR_ALREADY_LOADED;
		return 0;
	}
	window = hWndMain;
	message = messageId;
	status = CAMERA_LOADED;
	Notify();
	return 1;
}

int AT570_CAM_Close(void)
{
	if (status == CAMERA_OFF)
	{
		lastError = ERROR_ALREADY_UNLOADED;
		return 0;
	}
	status = CAMERA_OFF;
	Notify();
	return 1;
}

int32_t AT570_CAM_GetLastError(void)
{
	return lastError;
}

uint32_t AT570_CAM_GetStatus(void)
{
	return status;
}

int AT570_CAM_Capture(void)
{
	const char *dir = getenv("TMPDIR");
	if (status == CAMERA_OFF)
	{
		lastError = ERROR_NOT_LOADED;
		return 0;
	}
	snprintf(captureName, sizeof captureName, "%s/AT570CAM_%04u.bmp", dir && *dir ? dir : "/tmp", ++captures);
	if (!WriteBlankImage(captureName, CAPTURE_WIDTH, CAPTURE_HEIGHT))
	{
		captureName[0] = 0;
		lastError = ERROR_CAPTURE;
		return 0;
	}
	Notify();
	return 1;
}

/* bufferSize: the buffer's size in characters. */
int AT570_CAM_GetCaptureName(uint16_t *fileName, uint32_t *bufferSize)
{
	if (strlen(captureName) + 1 > *bufferSize / 2)
	{
		lastError = ERROR_BUFFER_SIZE;
		return 0;
	}
	CopyToWideBuffer(fileName, *bufferSize, captureName);
	return 1;
}
