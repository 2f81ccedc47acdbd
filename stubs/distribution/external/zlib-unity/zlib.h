/* Stand-in for the compression library's header (zlib): the checksum the runtime stand-in uses. */
#pragma once

#ifdef __cplusplus
extern "C" {
#endif

unsigned long adler32(unsigned long adler, const unsigned char* buf, unsigned int len);

#ifdef __cplusplus
}
#endif
