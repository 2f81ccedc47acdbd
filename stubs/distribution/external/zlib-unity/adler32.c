/* Stand-in for the compression library (zlib): its Adler-32 checksum, computed plainly. */
#include "zlib.h"

unsigned long adler32(unsigned long adler, const unsigned char* buf, unsigned int len)
{
    unsigned long a = adler & 0xffff, b = (adler >> 16) & 0xffff;
    for (unsigned int i = 0; i < len; i++)
    {
        a = (a + buf[i]) % 65521;
        b = (b + a) % 65521;
    }
    return (b << 16) | a;
}
