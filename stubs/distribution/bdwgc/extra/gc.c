/* Stand-in for the collector (bdwgc): hands out zeroed blocks from malloc and never collects;
   the heap size is the total handed out. */
#include <stdlib.h>
#include "gc.h"

static size_t s_HeapSize;

void* GC_malloc(size_t size)
{
    s_HeapSize += size;
    return calloc(1, size);
}

size_t GC_get_heap_size(void)
{
    return s_HeapSize;
}
