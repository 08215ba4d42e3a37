/* The reader both RFID reader stand-ins (AT570UHF, AT_UHF) export, each under its own prefix: the file that
   includes this defines UHF_API(name) as that prefix pasted before name. Only the calls an inventory and a
   memory read reach: opening succeeds, an inventory reports the tags in the field (UhfTags.h) and a bank read
   gives their memory. Each result goes to the window set with <prefix>HWND as WM_UHF_GET_MEMORY_DATA with
   WParam 0 (tag data), and the wrapper fetches it, while handling that message, with <prefix>GET_RESULT. */
#ifndef UHFREADER_H
#define UHFREADER_H

#include <stdint.h>
#include "MessageWindow.h"
#include "UhfTags.h"

#define WM_USER                  0x400
#define WM_UHF_GET_MEMORY_DATA   (WM_USER + 0x64A)

#define EPC_GEN2_ONE_TAG   0x65
#define EPC_GEN2_MULTI_TAG 0x66

/* The smallest buffer the wrapper hands over for a result, in characters. */
#define RESULT_CHARS 1024

static void *window;
static int opened;
static char result[RESULT_CHARS];

static void Report(const char *text)
{
	snprintf(result, sizeof result, "%s", text);
	SendToMessageWindow(window, WM_UHF_GET_MEMORY_DATA, 0, 0);
	result[0] = 0;
}

int UHF_API(Open)(void)
{
	UhfTagsInit();
	opened = 1;
	return 1;
}

int UHF_API(IsOpen)(void)
{
	return opened;
}

void UHF_API(HWND)(void *handle)
{
	window = handle;
}

void UHF_API(Close)(void)
{
	opened = 0;
}

void UHF_API(ReadUID)(uint8_t code)
{
	char epc[64];
	int count = code == EPC_GEN2_MULTI_TAG ? UHF_TAG_COUNT : code == EPC_GEN2_ONE_TAG ? 1 : 0;
	if (!opened)
		return;
	for (int t = 0; t < count; t++)
	{
		UhfTagEpc(&uhf_tags[t], epc, sizeof epc);
		Report(epc);
	}
}

/* A read without tag selection is answered by the first tag in the field. */
void UHF_API(BankSelectRead)(uint8_t bank, uint32_t start, uint32_t length, const void *accessPassword)
{
	char data[RESULT_CHARS];
	if (opened && UhfTagRead(&uhf_tags[0], bank, start, length, data, sizeof data))
		Report(data);
}

void UHF_API(GET_RESULT)(uint16_t *buffer)
{
	CopyToWideBuffer(buffer, RESULT_CHARS, result);
}

#endif
