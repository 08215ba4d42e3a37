/* Stand-in for the tags in an RFID reader's field (used by the AT570UHF and AT_UHF reader stand-ins): two
   EPC Class 1 Gen 2 tags with their four memory banks, held as 16-bit words. */
#ifndef UHFTAGS_H
#define UHFTAGS_H

#include <stdint.h>
#include <stdio.h>

/* Memory bank codes as the wrappers send them: ASCII '0' to '3'. */
#define BANK_RESERVED 0x30
#define BANK_EPC      0x31
#define BANK_TID      0x32
#define BANK_USER     0x33

typedef struct
{
	uint16_t reserved[4];	/* kill password, access password */
	uint16_t epc[8];	/* StoredCRC, PC (6-word EPC), EPC */
	uint16_t tid[6];
	uint16_t user[8];
} UhfTag;

#define UHF_TAG_COUNT 2

static UhfTag uhf_tags[UHF_TAG_COUNT] =
{
	{ { 0, 0, 0, 0 }, { 0, 0x3000, 0x3034, 0x257B, 0xF719, 0x4E40, 0x0000, 0x0001 },
	  { 0xE280, 0x1130, 0x2000, 0x1A2B, 0x3C4D, 0x0001 }, { 0x4C4F, 0x542D, 0x4131, 0x0000, 0, 0, 0, 0 } },
	{ { 0, 0, 0, 0 }, { 0, 0x3000, 0x3034, 0x257B, 0xF719, 0x4E40, 0x0000, 0x0002 },
	  { 0xE280, 0x1130, 0x2000, 0x1A2B, 0x3C4D, 0x0002 }, { 0x4C4F, 0x542D, 0x4232, 0x0000, 0, 0, 0, 0 } },
};

/* StoredCRC: CRC-16 (polynomial 0x1021, preset 0xFFFF, inverted) over the PC and EPC words. */
static void UhfTagsInit(void)
{
	for (int t = 0; t < UHF_TAG_COUNT; t++)
	{
		uint16_t crc = 0xFFFF;
		for (int w = 1; w < 8; w++)
			for (int b = 15; b >= 0; b--)
			{
				int bit = ((uhf_tags[t].epc[w] >> b) & 1) ^ (crc >> 15);
				crc = (uint16_t)(crc << 1);
				if (bit)
					crc ^= 0x1021;
			}
		uhf_tags[t].epc[0] = (uint16_t)~crc;
	}
}

static uint16_t *UhfTagBank(UhfTag *tag, int bank, uint32_t *words)
{
	switch (bank)
	{
	case BANK_RESERVED: *words = 4; return tag->reserved;
	case BANK_EPC: *words = 8; return tag->epc;
	case BANK_TID: *words = 6; return tag->tid;
	case BANK_USER: *words = 8; return tag->user;
	}
	*words = 0;
	return 0;
}

/* Hex text of `length` words of a bank from word `start`; 0 when the bank has no such words. */
static int UhfTagRead(UhfTag *tag, int bank, uint32_t start, uint32_t length, char *text, size_t size)
{
	uint32_t words;
	uint16_t *mem = UhfTagBank(tag, bank, &words);
	if (mem == 0 || length == 0 || start >= words || length > words - start || length * 4 + 1 > size)
		return 0;
	for (uint32_t i = 0; i < length; i++)
		sprintf(text + i * 4, "%04X", mem[start + i]);
	return 1;
}

/* The EPC a Gen 2 inventory reports, as hex. */
static void UhfTagEpc(UhfTag *tag, char *text, size_t size)
{
	UhfTagRead(tag, BANK_EPC, 2, (tag->epc[1] >> 11), text, size);
}

#endif
