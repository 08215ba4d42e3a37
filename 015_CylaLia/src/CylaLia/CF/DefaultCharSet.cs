// The Compact Framework marshals every string of a DllImport as UTF-16 (Windows CE has no other character
// set) and hands a string parameter over as a pointer to its own characters, which the device DLLs
// (001-003) fill in place with their results. Mono's default for a DllImport without CharSet is a
// one-byte copy that nothing is copied back from; this keeps the Compact Framework default for the
// program's module, so on Mono too such a string is passed as its own UTF-16 characters.
[module: System.Runtime.InteropServices.DefaultCharSet(System.Runtime.InteropServices.CharSet.Unicode)]
