/* Stand-in for the Windows CE system library coredll.dll: the calls that the
   terminal's programs make do nothing here. Built by Stubs.csproj into libcoredll.so. */
void keybd_event(unsigned char bVk, unsigned char bScan, int dwFlags, int dwExtraInfo)
{
}

int SipShowIM(int dwFlag)
{
	return 1;
}

void *SetCursor(void *hCursor)
{
	return 0;
}
