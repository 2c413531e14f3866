/* A working replacement, for Linux, of the two Windows INI file functions that IniFile imports from
 * kernel32. Mono finds it as libkernel32.so beside the assembly. Paths are Windows paths: '\' separates
 * folders. Section and key names match without regard to case; white space around names and values is
 * trimmed; lines that begin with ';' are comments. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static FILE *open_ini(const char *path, const char *mode)
{
    char *unix_path = strdup(path), *c;
    for (c = unix_path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *file = fopen(unix_path, mode);
    free(unix_path);
    return file;
}

static char *trim(char *text)
{
    char *end = text + strlen(text);
    while (isspace((unsigned char)*text))
        text++;
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* Splits one line in place: sets *section to the name where it is a section header; else, where it
 * is a key=value line, sets *key and *value. */
static void parse(char *line, char **section, char **key, char **value)
{
    char *text = trim(line), *equals = strchr(text, '=');
    *section = *key = *value = NULL;
    if (*text == '[' && strchr(text, ']')) {
        *strchr(text, ']') = '\0';
        *section = trim(text + 1);
    } else if (*text != ';' && equals) {
        *equals = '\0';
        *key = trim(text);
        *value = trim(equals + 1);
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char line[4096], *found_section, *found_key, *value;
    const char *result = def ? def : "";
    int in_section = 0, copied = 0;
    FILE *file = open_ini(path, "r");
    while (file && fgets(line, sizeof line, file)) {
        parse(line, &found_section, &found_key, &value);
        if (found_section)
            in_section = strcasecmp(found_section, section) == 0;
        else if (in_section && found_key && strcasecmp(found_key, key) == 0) {
            result = value;
            break;
        }
    }
    for (; copied < size - 1 && result[copied]; copied++)
        buffer[copied] = result[copied];
    if (size > 0)
        buffer[copied] = '\0';
    if (file)
        fclose(file);
    return copied;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char raw[4096], line[4096], *found_section, *found_key, *found_value, *text = NULL;
    size_t length = 0;
    int in_section = 0, seen_section = 0, done = 0;
    FILE *out = open_memstream(&text, &length), *file = open_ini(path, "r");
    while (file && fgets(raw, sizeof raw, file)) {
        parse(strcpy(line, raw), &found_section, &found_key, &found_value);
        if (found_section) {
            if (in_section && !done)
                done = fprintf(out, "%s=%s\n", key, value);
            in_section = strcasecmp(found_section, section) == 0;
            seen_section |= in_section;
        } else if (in_section && !done && found_key && strcasecmp(found_key, key) == 0) {
            done = fprintf(out, "%s=%s\n", key, value);
            continue;
        }
        fputs(raw, out);
        if (!strchr(raw, '\n'))
            fputc('\n', out);
    }
    if (file)
        fclose(file);
    if (!seen_section)
        fprintf(out, "[%s]\n", section);
    if (!done)
        fprintf(out, "%s=%s\n", key, value);
    fclose(out);
    FILE *written = open_ini(path, "w");
    long ok = written && fputs(text, written) >= 0;
    if (written && fclose(written) != 0)
        ok = 0;
    free(text);
    return ok;
}
