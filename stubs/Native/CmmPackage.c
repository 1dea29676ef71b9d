/* Stand-in for CmmPackage.dll, which reads a colour-management package (.cmf). Here a package is
 * read as the INI text of its device parameters: ReadDeviceParamEx returns that text. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char temp[1024]; char *text; } Package;

void *CreatePackageInst(const char *tempPath)
{
    Package *p = calloc(1, sizeof(Package));
    if (p && tempPath) strncpy(p->temp, tempPath, sizeof(p->temp) - 1);
    return p;
}

/* Loads the package file (a Windows path's backslashes read as slashes); returns a handle (1)
 * or 0 when it cannot be read. */
int OpenPackage(void *inst, const char *packName, int colorMode)
{
    Package *p = inst;
    FILE *f;
    long n;
    char path[4096], *c;
    if (!p || !packName) return 0;
    strncpy(path, packName, sizeof path - 1);
    path[sizeof path - 1] = 0;
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    f = fopen(path, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    free(p->text);
    p->text = malloc(n + 1);
    if (!p->text || fread(p->text, 1, n, f) != (size_t)n) { fclose(f); return 0; }
    p->text[n] = 0;
    fclose(f);
    return 1;
}

/* Copies the device parameters of an open package into the caller's buffer (2048 chars). */
int ReadDeviceParamEx(void *inst, int dataID, char **param)
{
    Package *p = inst;
    if (!p || !p->text || dataID == 0 || !param || !*param) return 0;
    strncpy(*param, p->text, 2047);
    (*param)[2047] = 0;
    return 1;
}

int ClosePackage(void *inst)
{
    Package *p = inst;
    if (p) { free(p->text); p->text = NULL; }
    return 1;
}

int DestroyPackageInst(void *inst)
{
    free(inst);
    return 1;
}
