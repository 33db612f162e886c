/* Stand-in for the two functions of Windows' user32 that NativeMethods imports; Mono on Linux loads
   it as libuser32.so from beside Cytator.exe. */
#include <stdint.h>

/* The same name gives the same id in every process: its FNV-1a hash, folded into 0xC000-0xFFFF. */
int RegisterWindowMessage(const char *name)
{
    uint32_t hash = 2166136261u;
    for (; *name; name++)
        hash = (hash ^ (unsigned char)*name) * 16777619u;
    return 0xC000 + (int)(hash % 0x4000);
}

/* Under X11 there is no window of another process to reach, so nothing is sent. */
int SendMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 0;
}
