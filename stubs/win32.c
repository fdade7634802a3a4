/*
 * Stand-in for the Win32 calls that colga makes and Linux lacks: kernel32's Sleep, winmm's
 * timeGetTime and msvcrt's fopen_s (stubs/gl.c and stubs/avifil.c hold the rest). App.config
 * maps those DLL names to libcolgawin32.so, the library built from the stubs/ files.
 */
#include <stdio.h>
#include <stdint.h>
#include <errno.h>
#include <time.h>

/* winmm: milliseconds from a fixed start, wrapping like the Win32 counter. */
uint32_t timeGetTime(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

/* kernel32 */
void Sleep(uint32_t ms)
{
    struct timespec ts;
    ts.tv_sec = ms / 1000u;
    ts.tv_nsec = (long)(ms % 1000u) * 1000000L;
    nanosleep(&ts, NULL);
}

/* msvcrt: glibc has fopen but no fopen_s. */
int fopen_s(FILE **file, const char *name, const char *mode)
{
    if (file == NULL || name == NULL || mode == NULL)
        return EINVAL;
    *file = fopen(name, mode);
    return *file != NULL ? 0 : errno;
}
