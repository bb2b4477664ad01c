/* Stand-in for the native SHA256.dll that src/VelraNex/SHA.cs imports (the launcher's own
   DLL is not in this code). Built with gcc as SHA256.dll, on Linux or with MinGW-w64 on Windows:
   gcc -shared -fPIC -o SHA256.dll SHA256.c -lcrypto */
#include <string.h>
#include <openssl/evp.h>

/* Writes the lowercase hexadecimal SHA-256 of data, 64 characters and a NUL, into outdata. */
void SHA256(const char *data, char *outdata)
{
    unsigned char digest[EVP_MAX_MD_SIZE];
    unsigned int length = 0;
    static const char hex[] = "0123456789abcdef";
    unsigned int i;

    EVP_Digest(data, strlen(data), digest, &length, EVP_sha256(), NULL);

    for (i = 0; i < length; i++)
    {
        outdata[i * 2] = hex[digest[i] >> 4];
        outdata[i * 2 + 1] = hex[digest[i] & 0x0f];
    }
    outdata[length * 2] = '\0';
}
