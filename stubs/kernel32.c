/*
 * Stand-in for the two Windows profile functions that src/DaldelorTools.cs imports from
 * kernel32, GetProfileString and WriteProfileString, for running under Mono. Mono loads it as
 * libkernel32.so from the folder of the assembly that imports "kernel32".
 * The values live in the text file win.ini in the folder named by WINDIR, else in the current
 * folder: "[section]" lines with "key=value" lines beneath them. Section and key names match
 * without regard to case.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key stands in the profile text, or where a new key of its section goes. */
struct place
{
    long value_start, value_end; /* the value's offsets; value_start is -1 when the key is missing */
    long insert_at;              /* after the section's last line; -1 when the section is missing */
};

static void profile_path(char *path, size_t size)
{
    const char *dir = getenv("WINDIR");
    if (dir != NULL && dir[0] != '\0')
        snprintf(path, size, "%s/win.ini", dir);
    else
        snprintf(path, size, "win.ini");
}

/* The whole profile as one zero-terminated text; a missing file reads as empty. */
static char *read_profile(const char *path, long *length)
{
    FILE *f = fopen(path, "rb");
    long size = 0;
    if (f != NULL && fseek(f, 0, SEEK_END) == 0)
        size = ftell(f);
    if (size < 0)
        size = 0;
    char *text = malloc(size + 1);
    if (f != NULL)
    {
        rewind(f);
        size = (long)fread(text, 1, size, f);
        fclose(f);
    }
    text[size] = '\0';
    *length = size;
    return text;
}

static struct place find(const char *text, long length, const char *section, const char *key)
{
    struct place p = { -1, -1, -1 };
    size_t section_len = strlen(section), key_len = strlen(key);
    int in_section = 0;
    long line = 0;
    while (line < length)
    {
        const char *nl = memchr(text + line, '\n', length - line);
        long next = nl != NULL ? nl - text + 1 : length;
        long end = nl != NULL ? nl - text : length;
        if (end > line && text[end - 1] == '\r')
            end--;
        if (text[line] == '[')
        {
            const char *close = memchr(text + line, ']', end - line);
            in_section = close != NULL && (size_t)(close - text - line - 1) == section_len
                && strncasecmp(text + line + 1, section, section_len) == 0;
            if (in_section)
                p.insert_at = next;
        }
        else if (in_section && end > line)
        {
            p.insert_at = next;
            if ((size_t)(end - line) > key_len && text[line + key_len] == '='
                && strncasecmp(text + line, key, key_len) == 0)
            {
                p.value_start = line + key_len + 1;
                p.value_end = end;
                return p;
            }
        }
        line = next;
    }
    return p;
}

int GetProfileString(const char *section, const char *key, const char *fallback, char *buffer, int size)
{
    if (size <= 0)
        return 0;
    char path[4096];
    profile_path(path, sizeof path);
    long length;
    char *text = read_profile(path, &length);
    struct place p = find(text, length, section, key);
    const char *value = fallback != NULL ? fallback : "";
    long count = (long)strlen(value);
    if (p.value_start >= 0)
    {
        value = text + p.value_start;
        count = p.value_end - p.value_start;
    }
    if (count > size - 1)
        count = size - 1;
    memcpy(buffer, value, count);
    buffer[count] = '\0';
    free(text);
    return (int)count;
}

int WriteProfileString(const char *section, const char *key, const char *value)
{
    char path[4096];
    profile_path(path, sizeof path);
    long length;
    char *text = read_profile(path, &length);
    struct place p = find(text, length, section, key);
    FILE *f = fopen(path, "wb");
    if (f == NULL)
    {
        free(text);
        return 0;
    }
    if (p.value_start >= 0)
    {
        fwrite(text, 1, p.value_start, f);
        fputs(value, f);
        fwrite(text + p.value_end, 1, length - p.value_end, f);
    }
    else if (p.insert_at >= 0)
    {
        fwrite(text, 1, p.insert_at, f);
        fprintf(f, "%s%s=%s\n", text[p.insert_at - 1] == '\n' ? "" : "\n", key, value);
        fwrite(text + p.insert_at, 1, length - p.insert_at, f);
    }
    else
    {
        fwrite(text, 1, length, f);
        fprintf(f, "%s[%s]\n%s=%s\n", length > 0 && text[length - 1] != '\n' ? "\n" : "", section, key, value);
    }
    int written = fclose(f) == 0;
    free(text);
    return written;
}
