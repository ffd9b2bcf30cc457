/* Stand-in for Windows' kernel32, which is not on these machines: built into libkernel32.so,
   which Mono loads for DllImport("kernel32"). Holds only GetPrivateProfileString, the one
   function that Payment.cs calls. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* Drops the blanks at both ends of s, in place. */
static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* Copies key's value in [section] of filePath, or def, into retVal cut to size-1 characters,
   and returns the number of characters copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char line[1024];
    const char *value = def;
    int inSection = 0;
    size_t n;
    FILE *f = fopen(filePath, "r");
    if (f)
    {
        while (fgets(line, sizeof line, f))
        {
            char *s = trim(line);
            char *eq = strchr(s, '=');
            if (*s == '[')
            {
                char *close = strchr(s, ']');
                if (close)
                    *close = '\0';
                inSection = strcasecmp(trim(s + 1), section) == 0;
            }
            else if (inSection && eq)
            {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0)
                {
                    value = trim(eq + 1);
                    break;
                }
            }
        }
        fclose(f);
    }
    n = strlen(value);
    if (n > (size_t)size - 1)
        n = size - 1;
    memcpy(retVal, value, n);
    retVal[n] = '\0';
    return (int)n;
}
