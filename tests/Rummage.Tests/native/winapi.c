/*
 * Test stand-in for the Windows API (user32 GetLastInputInfo, kernel32 GetLastError), which Mono
 * on Linux does not have. The test project builds it beside the tests as libUser32.so and
 * libKernel32.so, the names Mono looks for when the code asks for User32.dll and Kernel32.dll.
 * It reports no input since the machine started: the user is idle.
 */

typedef struct
{
    unsigned int cbSize;
    unsigned int dwTime;
} LASTINPUTINFO;

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    plii->dwTime = 0;
    return 1;
}

unsigned int GetLastError(void)
{
    return 0;
}
