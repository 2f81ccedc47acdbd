/* Stand-in for the prebuilt platform-abstraction library (baselib); build-baselib.sh builds it
   into the static library the build logic links. */
#include "Baselib.h"

const char* Baselib_PlatformName(void)
{
#if defined(__EMSCRIPTEN__)
    return "WebGL";
#elif defined(__linux__)
    return "Linux";
#else
    return "unknown";
#endif
}
