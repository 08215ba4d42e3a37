/* Stand-in for AT570UHF.dll, the UHF RFID reader module of the AT570 terminal (wrapped by
   002_AT570UHFNET AT570UHF_NET): the reader of stubs/native/UhfReader.h under the prefix AT570UHF_. The
   wrapper fetches a result with AT570UHF_GET_RESULT_MESSAGE (or AT570UHF_GET_RESULT). */
#define UHF_API(name) AT570UHF_##name
#include "../UhfReader.h"

void AT570UHF_GET_RESULT_MESSAGE(uint16_t *buffer, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
	CopyToWideBuffer(buffer, RESULT_CHARS, result);
}
