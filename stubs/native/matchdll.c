/*
 * Stand-in for the vendor fingerprint matching library Matchdll.dll.
 * It is NOT part of the RALLAREN product: it only lets the managed code that
 * P/Invokes Matchdll.dll load and run on Linux for development and tests.
 * Matching is exact template equality, not real fingerprint matching.
 */
#include <string.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif
#define EXPORT __attribute__((visibility("default")))

/* Returns 1 when both templates are non-null, non-empty and equal, else 0. */
EXPORT int WINAPI process(const char *regTemp, const char *verifyTemp)
{
    if (regTemp == NULL || verifyTemp == NULL)
        return 0;
    if (regTemp[0] == '\0' || verifyTemp[0] == '\0')
        return 0;
    return strcmp(regTemp, verifyTemp) == 0 ? 1 : 0;
}
