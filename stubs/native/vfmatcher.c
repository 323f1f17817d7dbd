/* Stand-in for the VeriFinger matcher library (VFMatcher.dll), not Neurotec's code: matchers can be created and
   freed, but the library is never registered, so VeriFinger's licence check stays in force. */
#include <stdlib.h>

int VfmIsRegistered(void) { return 0; }

int VfmCreate(void **hMatcher)
{
    *hMatcher = calloc(1, 16);
    return *hMatcher ? 0 : -1;
}

void VfmFree(void *hMatcher) { free(hMatcher); }
