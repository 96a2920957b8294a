/*
 * Stand-in for Windows' shell32.dll, which these machines lack: SHChangeNotify prints each notice
 * to standard output instead of telling Explorer to repaint. Mono loads it as libshell32.so for
 * [DllImport("shell32.dll")] when it lies beside the program.
 */
#include <stdint.h>
#include <stdio.h>

#define SHCNF_TYPE  0x00FF
#define SHCNF_PATHW 0x0005

/* Writes a NUL-terminated UTF-16 string as UTF-8. */
static void print_utf16(const uint16_t *s)
{
    while (*s) {
        uint32_t c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
        if (c < 0x80) {
            putchar((int)c);
        } else if (c < 0x800) {
            putchar(0xC0 | (c >> 6));
            putchar(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            putchar(0xE0 | (c >> 12));
            putchar(0x80 | ((c >> 6) & 0x3F));
            putchar(0x80 | (c & 0x3F));
        } else {
            putchar(0xF0 | (c >> 18));
            putchar(0x80 | ((c >> 12) & 0x3F));
            putchar(0x80 | ((c >> 6) & 0x3F));
            putchar(0x80 | (c & 0x3F));
        }
    }
}

void SHChangeNotify(int32_t wEventId, uint32_t uFlags, const void *dwItem1, const void *dwItem2)
{
    (void)dwItem2;
    printf("SHChangeNotify event=0x%08X flags=0x%04X", (unsigned)wEventId, (unsigned)uFlags);
    if ((uFlags & SHCNF_TYPE) == SHCNF_PATHW && dwItem1 != NULL) {
        fputs(" path=", stdout);
        print_utf16((const uint16_t *)dwItem1);
    }
    putchar('\n');
    fflush(stdout);
}
