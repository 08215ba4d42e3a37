/* Stand-in for AT_UHF.dll, the AT UHF RFID reader library (wrapped by 003_ATUHFNET CUHFHost): the reader
   of stubs/native/UhfReader.h under the prefix AT_UHF_. */
#define UHF_API(name) AT_UHF_##name
#include "../UhfReader.h"
