/* Stand-in for the kernel32 calls the program makes (Windows only): LoadLibrary, GetProcAddress,
   GetLastError and RtlMoveMemory, on top of dlopen, dlsym and memmove. */
#include <dlfcn.h>
#include <errno.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    return dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int GetLastError(void)
{
    return errno;
}

void RtlMoveMemory(void *destination, const void *source, unsigned int length)
{
    memmove(destination, source, length);
}
