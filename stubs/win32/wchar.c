/* Stand-in for Windows' wide-character conversion (kernel32's WideCharToMultiByte), part of
 * libwin32stub.so; BradaVex.dll.config maps kernel32.dll to that library. UTF-16 in, UTF-8 or the
 * ANSI code page out; here the ANSI code page is single-byte Latin-1. */
#include <stdint.h>

#define CP_ACP 0u
#define CP_THREAD_ACP 3u
#define CP_UTF8 65001u

/* Converts cchWideChar UTF-16 units (-1: up to and with the terminating zero) into the code page.
 * With cbMultiByte 0 it returns the bytes needed; when the output does not fit it returns 0, having
 * written nothing in UTF-8 and as much as fits in the ANSI code page; any other code page gives 0.
 * On the ANSI code page a character beyond Latin-1 becomes the default character ('?' when none
 * is given). */
int WideCharToMultiByte(uint32_t codePage, uint32_t flags, const uint16_t *wide, int cchWideChar,
                        char *multi, int cbMultiByte, const char *defaultChar, int *usedDefaultChar)
{
    int pass, i, n = 0;
    if ((codePage != CP_UTF8 && codePage != CP_ACP && codePage != CP_THREAD_ACP) || wide == 0 || cbMultiByte < 0)
        return 0;
    if (usedDefaultChar)
        *usedDefaultChar = 0;
    if (cchWideChar < 0)
        for (cchWideChar = 1; wide[cchWideChar - 1] != 0; cchWideChar++)
            ;
    for (pass = 0; pass < 2; pass++) {
        if (pass == 1 && (cbMultiByte == 0 || (n > cbMultiByte && codePage == CP_UTF8)))
            return cbMultiByte == 0 ? n : 0;
        n = 0;
        for (i = 0; i < cchWideChar; i++) {
            uint32_t c = wide[i];
            unsigned char out[4];
            int len, k;
            if (c >= 0xD800 && c < 0xDC00 && i + 1 < cchWideChar && wide[i + 1] >= 0xDC00 && wide[i + 1] < 0xE000)
                c = 0x10000 + ((c - 0xD800) << 10) + (wide[++i] - 0xDC00);
            else if (c >= 0xD800 && c < 0xE000)
                c = 0xFFFD;
            if (codePage != CP_UTF8) {
                out[0] = c < 0x100 ? (unsigned char)c : defaultChar ? (unsigned char)*defaultChar : '?'; len = 1;
                if (c >= 0x100 && usedDefaultChar)
                    *usedDefaultChar = 1;
            } else if (c < 0x80) {
                out[0] = (unsigned char)c; len = 1;
            } else if (c < 0x800) {
                out[0] = 0xC0 | (c >> 6); out[1] = 0x80 | (c & 0x3F); len = 2;
            } else if (c < 0x10000) {
                out[0] = 0xE0 | (c >> 12); out[1] = 0x80 | ((c >> 6) & 0x3F); out[2] = 0x80 | (c & 0x3F); len = 3;
            } else {
                out[0] = 0xF0 | (c >> 18); out[1] = 0x80 | ((c >> 12) & 0x3F);
                out[2] = 0x80 | ((c >> 6) & 0x3F); out[3] = 0x80 | (c & 0x3F); len = 4;
            }
            for (k = 0; k < len; k++, n++)
                if (pass == 1 && n < cbMultiByte)
                    multi[n] = (char)out[k];
        }
    }
    return n > cbMultiByte ? 0 : n;
}
