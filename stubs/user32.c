/* Stands in for the two user32.dll functions that Program.cs imports (NativeMethods), which Linux lacks.
 * RegisterWindowMessage: the same name (case-insensitive, as on Windows) gives the same id in every
 * process, in the registered-message range 0xC000-0xFFFF (0xC000 + FNV-1a hash of the name mod 0x4000).
 * PostMessage: there is no window-message broadcast here, so nothing is posted and it returns 0 (FALSE,
 * the Windows answer for a message not posted); Program.cs ignores the result.
 * The client's csproj builds this to libuser32stub.so; the client's App.config maps "user32" to it. */
#include <ctype.h>
#include <stdint.h>

int RegisterWindowMessage(const char *name)
{
    uint32_t h = 2166136261u;
    if (name == 0)
        return 0;
    for (; *name; name++)
        h = (h ^ (uint32_t)tolower((unsigned char)*name)) * 16777619u;
    return 0xC000 + (int)(h % 0x4000);
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
