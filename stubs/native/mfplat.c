/* Stand-in for Media Foundation's mfplat.dll: MFStartup and MFShutdown succeed (S_OK)
   and do nothing else; no media work is done here. */
int MFStartup(int version, int flags) { return 0; }
int MFShutdown(void) { return 0; }
