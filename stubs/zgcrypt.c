/* Stand-in for zgcrypt.dll, whose md5 base_function.ComputeMd5Hex (002 base_function.cs) imports.
 * Built with gcc into libzgcrypt.so beside Jalmevik.dll. md5 writes the 32-character lower-case hex
 * MD5 of the source's bytes, with its closing NUL, into output and answers 0; the hashing is the
 * system's libcrypto (libssl3's libcrypto.so.3). */
#include <stddef.h>
#include <stdio.h>
#include <string.h>

unsigned char *MD5(const unsigned char *d, size_t n, unsigned char *md);

int md5(const char *source, char *output)
{
    unsigned char digest[16];
    int i;
    MD5((const unsigned char *)source, strlen(source), digest);
    for (i = 0; i < 16; i++)
        sprintf(output + 2 * i, "%02x", digest[i]);
    return 0;
}
