/* Stand-in for the VeriFinger extractor library (VFExtractor.dll), not Neurotec's code: extractors can be created and
   freed, but the library is never registered, so VeriFinger's licence check stays in force. */
#include <stdlib.h>

int VfeIsRegistered(void) { return 0; }

int VfeCreate(void **hExtractor)
{
    *hExtractor = calloc(1, 16);
    return *hExtractor ? 0 : -1;
}

int VfeFree(void *hExtractor) { free(hExtractor); return 0; }
