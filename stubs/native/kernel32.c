/* Stand-in for the kernel32 calls Fenlaza's Dll.cs makes (LoadLibrary, GetProcAddress, FreeLibrary), not Microsoft's code.
   Libraries are opened from the folder this file's library sits in. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info info;
    char path[PATH_MAX];
    const char *slash;
    if (name == NULL) return NULL;
    if (strchr(name, '/') == NULL && dladdr((void *)LoadLibrary, &info) && info.dli_fname && (slash = strrchr(info.dli_fname, '/')))
    {
        snprintf(path, sizeof path, "%.*s/%s", (int)(slash - info.dli_fname), info.dli_fname, name);
        name = path;
    }
    return dlopen(name, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
