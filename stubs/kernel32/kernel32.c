/* Stand-in for the two kernel32 settings calls that Windows alone has,
 * GetPrivateProfileStringW and WritePrivateProfileStringW: they read and write the
 * INI file for real, over UTF-16 strings, the file itself held in UTF-8.
 * Section and key names match without regard to case; backslashes in the path become '/'.
 * Built with gcc into libkernel32.so; App.config maps kernel32.dll to it under Mono. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t WCHAR;

/* UTF-16 -> UTF-8, in a buffer the caller frees */
static char *to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = c;
        } else if (c < 0x800) {
            *p++ = 0xC0 | c >> 6;
            *p++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *p++ = 0xE0 | c >> 12;
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | c >> 18;
            *p++ = 0x80 | (c >> 12 & 0x3F);
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return out;
}

/* UTF-8 [s, e) -> UTF-16: at most size-1 characters, then a NUL; returns the count copied */
static uint32_t copy_utf16(const char *s, const char *e, WCHAR *buf, uint32_t size)
{
    uint32_t n = 0;
    if (size == 0) return 0;
    while (s < e && n + 1 < size) {
        uint32_t c = (unsigned char)*s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0xFF;
        while (more-- > 0 && s < e && ((unsigned char)*s & 0xC0) == 0x80)
            c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 >= size) break;
            buf[n++] = 0xD800 + ((c - 0x10000) >> 10);
            buf[n++] = 0xDC00 + (c & 0x3FF);
        } else {
            buf[n++] = c;
        }
    }
    buf[n] = 0;
    return n;
}

static char *file_path(const WCHAR *name)
{
    char *path = to_utf8(name);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    return path;
}

/* The whole file, NUL-terminated; empty when it can't be read */
static char *read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    *len = 0;
    if (!f) return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *buf = malloc(size + 1);
    *len = fread(buf, 1, size, f);
    buf[*len] = 0;
    fclose(f);
    return buf;
}

static void trim(const char *buf, size_t *a, size_t *b)
{
    while (*a < *b && isspace((unsigned char)buf[*a])) (*a)++;
    while (*b > *a && isspace((unsigned char)buf[*b - 1])) (*b)--;
}

static int same_name(const char *buf, size_t a, size_t b, const char *name)
{
    trim(buf, &a, &b);
    return strlen(name) == b - a && strncasecmp(buf + a, name, b - a) == 0;
}

/* Where the key stands in the file: its line [line, next) and value [value, value_end);
 * insert is the end of the section's last line, -1 without the section */
struct place {
    long line, next, value, value_end, insert;
};

static struct place find(const char *buf, size_t len, const char *app, const char *key)
{
    struct place r = { -1, -1, -1, -1, -1 };
    int in_section = 0;
    size_t pos = 0;
    while (pos < len) {
        size_t end = pos;
        while (end < len && buf[end] != '\n') end++;
        size_t next = end < len ? end + 1 : end;
        size_t a = pos, b = end;
        trim(buf, &a, &b);
        if (a < b && buf[a] == '[') {
            if (in_section) break;
            size_t close = a + 1;
            while (close < b && buf[close] != ']') close++;
            in_section = same_name(buf, a + 1, close, app);
            if (in_section) r.insert = next;
        } else if (in_section && a < b) {
            r.insert = next;
            const char *eq = memchr(buf + a, '=', b - a);
            if (eq && same_name(buf, a, eq - buf, key)) {
                size_t va = eq - buf + 1, vb = b;
                trim(buf, &va, &vb);
                r.line = pos;
                r.next = next;
                r.value = va;
                r.value_end = vb;
                break;
            }
        }
        pos = next;
    }
    return r;
}

uint32_t GetPrivateProfileStringW(const WCHAR *lpAppName, const WCHAR *lpKeyName, const WCHAR *lpDefault,
                                  WCHAR *lpReturnedString, uint32_t nSize, const WCHAR *lpFileName)
{
    char *path = file_path(lpFileName), *app = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    size_t len;
    char *buf = read_file(path, &len);
    struct place r = find(buf, len, app, key);
    uint32_t n;
    if (r.value >= 0) {
        n = copy_utf16(buf + r.value, buf + r.value_end, lpReturnedString, nSize);
    } else {
        char *def = to_utf8(lpDefault);
        n = copy_utf16(def, def + strlen(def), lpReturnedString, nSize);
        free(def);
    }
    free(buf);
    free(path);
    free(app);
    free(key);
    return n;
}

int WritePrivateProfileStringW(const WCHAR *lpAppName, const WCHAR *lpKeyName, const WCHAR *lpString,
                               const WCHAR *lpFileName)
{
    char *path = file_path(lpFileName), *app = to_utf8(lpAppName), *key = to_utf8(lpKeyName);
    char *value = to_utf8(lpString);
    size_t len;
    char *buf = read_file(path, &len);
    struct place r = find(buf, len, app, key);
    /* The new line replaces the key's line, ends its section, or ends the file in a new section */
    size_t head = r.line >= 0 ? r.line : r.insert >= 0 ? r.insert : len;
    size_t tail = r.line >= 0 ? r.next : head;
    const char *sep = head > 0 && buf[head - 1] != '\n' ? "\r\n" : "";
    int ok = 0;
    FILE *f = fopen(path, "wb");
    if (f) {
        fwrite(buf, 1, head, f);
        fputs(sep, f);
        if (r.insert < 0) fprintf(f, "[%s]\r\n", app);
        fprintf(f, "%s=%s\r\n", key, value);
        fwrite(buf + tail, 1, len - tail, f);
        ok = fclose(f) == 0;
    }
    free(buf);
    free(path);
    free(app);
    free(key);
    free(value);
    return ok;
}
