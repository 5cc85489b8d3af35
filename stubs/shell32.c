/* Stand-in for Windows' shell32.dll under Mono: the SHChangeNotify that
   CisShellExtension imports. No shell listens here, so it tells stderr. */
#include <stdint.h>
#include <stdio.h>

void SHChangeNotify(int32_t eventID, uint32_t flags, void *item1, void *item2)
{
    fprintf(stderr, "SHChangeNotify: event 0x%08X\n", (unsigned)eventID);
}
