/* Stand-in for the two Win32 calls the setup makes (kernel32 AttachConsole, user32
 * RegisterWindowMessage), which Mono does not have. Setup.exe.config maps kernel32.dll and
 * user32.dll to this library. */
#include <string.h>
#include <stdlib.h>

/* A process here always writes to the console (terminal) that started it. */
int AttachConsole(int processId)
{
    return 1;
}

/* One id per string in 0xC000..0xFFFF, as Windows gives; 0 when the range is used up. */
unsigned int RegisterWindowMessage(const char *name)
{
    static char *names[0x4000];
    static unsigned int count;
    unsigned int i;
    for (i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0)
            return 0xC000 + i;
    if (count == 0x4000)
        return 0;
    names[count] = strdup(name);
    return 0xC000 + count++;
}
