/* Stand-in for PlaySound of coredll.dll (Windows CE), imported by the AT570UHF and AT_UHF reader wrappers
   for their success and failure sounds. There is no sound here: it plays nothing and reports success. */

int PlaySound(const void *sound, void *module, int flags)
{
	return 1;
}
