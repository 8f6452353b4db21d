/* Stand-in for user32.dll's SetForegroundWindow under Mono (mapped by FlashMe.exe.config's dllmap).
 * There is no Windows desktop to bring a window forward on, so the call reports that nothing changed. */
int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 0;
}
