/* Stand-in for the collector's public header (bdwgc): only the calls the runtime stand-in makes. */
#pragma once
#include <stddef.h>

#ifdef __cplusplus
extern "C" {
#endif

void* GC_malloc(size_t size);
size_t GC_get_heap_size(void);

#ifdef __cplusplus
}
#endif
