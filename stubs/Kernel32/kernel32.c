/*
 * Stand-in for the few Windows kernel32.dll functions that the suite imports (012's DBC reader:
 * LoadLibrary, GetProcAddress, FreeLibrary; 007's HiResTimer: QueryPerformanceCounter,
 * QueryPerformanceFrequency). Mono on Linux cannot resolve them, so each assembly that imports
 * them maps kernel32.dll to this library (libkernel32.so) in its .dll.config. Built by
 * Kernel32.targets with gcc.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <time.h>

void *LoadLibrary(const char *path)
{
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : 0;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

/* The counter ticks in nanoseconds of the monotonic clock. */
int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
    {
        return 0;
    }
    *count = (int64_t)now.tv_sec * 1000000000LL + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
