/* Stand-in for the platform-abstraction library's public header (baselib). */
#pragma once

#ifdef __cplusplus
extern "C" {
#endif

/* The platform the library was built for, e.g. "Linux" or "WebGL". */
const char* Baselib_PlatformName(void);

#ifdef __cplusplus
}
#endif
