/*
 * Stand-in for SetLocalTime of Kernel32.dll, the Windows system library, which
 * a Linux machine lacks. Helper.SetLocalTime (src/Semi/Secs/Utils/Utils.cs) calls it
 * through DllImport("Kernel32.dll"); the build compiles this file into
 * Kernel32.dll.so beside the assemblies. It never changes this machine's clock:
 * it writes the requested date and time to standard error and returns 1.
 */
#include <stdio.h>

typedef struct
{
    unsigned short wYear;
    unsigned short wMonth;
    unsigned short wDayOfWeek;
    unsigned short wDay;
    unsigned short wHour;
    unsigned short wMinute;
    unsigned short wSecond;
    unsigned short wMilliseconds;
} SYSTEMTIME;

int SetLocalTime(const SYSTEMTIME *t)
{
    fprintf(stderr, "SetLocalTime %04u-%02u-%02u %02u:%02u:%02u.%03u\n",
            t->wYear, t->wMonth, t->wDay, t->wHour, t->wMinute, t->wSecond, t->wMilliseconds);
    return 1;
}
