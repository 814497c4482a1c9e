/* Shared part of the scale library stand-ins (stubs/<Vendor>.c): paths, files and ini text.
 * Each stand-in keeps what a scale is sent in $SCALESTUB_DIR (else the working folder) as
 * <Library>_<ip>.<kind>, so a try or test can read it. The drivers hand over Windows paths
 * (folder\file); they are read here with the backslashes turned into slashes. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dlfcn.h>
#include <iconv.h>

static void unix_path(char *out, size_t len, const char *path)
{
    char *p;
    snprintf(out, len, "%s", path ? path : "");
    for (p = out; *p; p++)
        if (*p == '\\') *p = '/';
}

static void keep_path(char *out, size_t len, const char *lib, const char *ip, const char *kind)
{
    const char *dir = getenv("SCALESTUB_DIR");
    snprintf(out, len, "%s/%s_%s.%s", dir && *dir ? dir : ".", lib, ip, kind);
}

/* The folder of this library, where a Windows DLL looks for the files its program writes beside it. */
static void lib_file(char *out, size_t len, const char *name)
{
    Dl_info info;
    char dir[512] = ".";
    if (dladdr((void *)lib_file, &info) && info.dli_fname && strrchr(info.dli_fname, '/'))
        snprintf(dir, sizeof dir, "%.*s", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
    snprintf(out, len, "%s/%s", dir, name);
}

/* Whole file, NUL-ended, with a UTF-8 byte order mark dropped; NULL when it can't be read. */
static char *read_all(const char *path, size_t *size)
{
    char name[1024];
    FILE *f;
    char *data;
    long n;
    unix_path(name, sizeof name, path);
    f = fopen(name, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(n + 2);
    n = (long)fread(data, 1, n, f);
    fclose(f);
    data[n] = data[n + 1] = 0;
    if (n >= 3 && memcmp(data, "\xEF\xBB\xBF", 3) == 0) { memmove(data, data + 3, n - 1); n -= 3; }
    if (size) *size = n;
    return data;
}

static int write_all(const char *path, const char *mode, const char *data, size_t size)
{
    char name[1024];
    FILE *f;
    unix_path(name, sizeof name, path);
    f = fopen(name, mode);
    if (!f) return -1;
    fwrite(data, 1, size, f);
    fclose(f);
    return 0;
}

/* UTF-16LE (a leading FF FE dropped) to a new UTF-8 string. */
static char *utf16_to_utf8(const char *data, size_t size)
{
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    size_t outsize = size * 2 + 4, outleft = outsize;
    char *out = calloc(outsize, 1), *in = (char *)data, *o = out;
    if (size >= 2 && (unsigned char)data[0] == 0xFF && (unsigned char)data[1] == 0xFE) { in += 2; size -= 2; }
    iconv(cd, &in, &size, &o, &outleft);
    iconv_close(cd);
    return out;
}

static int count_lines(const char *text)
{
    int n = 0;
    for (; *text; text++)
        if (*text == '\n') n++;
    return n;
}

/* Value of key in [section] of ini text (names ignore case); "" when absent. */
static void ini_get(const char *text, const char *section, const char *key, char *out, size_t len)
{
    const char *line = text;
    int in_section = 0;
    size_t klen = strlen(key);
    out[0] = 0;
    while (line && *line) {
        const char *end = strpbrk(line, "\r\n");
        size_t n = end ? (size_t)(end - line) : strlen(line);
        if (line[0] == '[')
            in_section = n == strlen(section) + 2 && strncasecmp(line + 1, section, strlen(section)) == 0;
        else if (in_section && n > klen && strncasecmp(line, key, klen) == 0 && line[klen] == '=') {
            snprintf(out, len, "%.*s", (int)(n - klen - 1), line + klen + 1);
            return;
        }
        line = end ? end + 1 : NULL;
    }
}
