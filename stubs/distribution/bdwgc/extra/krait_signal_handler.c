/* Stand-in for the collector's signal-handler source (bdwgc): the build compiles it on every
   platform, the stand-in collector needs nothing from it. */
#include "gc.h"
