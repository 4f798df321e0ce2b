/*
 * Stand-in for the VISA library (visa64.dll) and the PXI hardware behind it, which these machines
 * lack. Built with gcc into a shared library named visa64.dll and found through LD_LIBRARY_PATH,
 * it exports the eight VISA functions that AbsIO binds.
 *
 * It serves the resources listed in the text file that the environment variable
 * VISA_STUB_RESOURCES names, read again at each viOpenDefaultRM. One line a resource, fields
 * separated by spaces:
 *     name vendor-id product-id slot chassis model-name [alias]
 * with the two ids in hex, for example
 *     PXI0::CHASSIS1::SLOT3::FUNC0::INSTR 15BC 133B 3 1 M9410A VXT1
 * A resource listed without a model name has no VI_ATTR_MODEL_NAME. Lines that do not hold at
 * least the first five fields are passed over.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef int ViStatus;
typedef unsigned int ViSession;
typedef unsigned int ViAttr;

#define VI_SUCCESS 0
#define VI_ERROR_SYSTEM_ERROR ((ViStatus)0xBFFF0000)
#define VI_ERROR_INV_OBJECT ((ViStatus)0xBFFF000E)
#define VI_ERROR_RSRC_NFOUND ((ViStatus)0xBFFF0011)
#define VI_ERROR_INV_RSRC_NAME ((ViStatus)0xBFFF0012)
#define VI_ERROR_NSUP_ATTR ((ViStatus)0xBFFF001D)

#define VI_ATTR_MANF_ID 0x3FFF00D9u
#define VI_ATTR_MODEL_CODE 0x3FFF00DFu
#define VI_ATTR_SLOT 0x3FFF00E8u
#define VI_ATTR_PXI_CHASSIS 0x3FFF0206u
#define VI_ATTR_MODEL_NAME 0xBFFF0077u

#define VI_INTF_PXI 5
#define VI_INTF_USB 7

#define MAX_RESOURCES 64
#define RESOURCE_MANAGER 1
#define FIND_LIST 2
#define FIRST_INSTRUMENT 100

struct resource
{
    char name[256];
    unsigned int vendor;
    unsigned int product;
    int slot;
    int chassis;
    char model[256];
    char alias[256];
};

static struct resource resources[MAX_RESOURCES];
static int resource_count;
static int found[MAX_RESOURCES];
static int found_count;
static int found_next;

static int same_char(char pattern, char c)
{
    return pattern == '?' || tolower((unsigned char)pattern) == tolower((unsigned char)c);
}

/* VISA's expressions: ? is any one character, * repeats what precedes it, case is ignored. */
static int matches(const char *pattern, const char *text)
{
    if (*pattern == '\0')
    {
        return *text == '\0';
    }
    if (pattern[1] == '*')
    {
        do
        {
            if (matches(pattern + 2, text))
            {
                return 1;
            }
        } while (*text != '\0' && same_char(*pattern, *text++));
        return 0;
    }
    return *text != '\0' && same_char(*pattern, *text) && matches(pattern + 1, text + 1);
}

static int find_resource(const char *name)
{
    for (int i = 0; i < resource_count; i++)
    {
        if (strcasecmp(resources[i].name, name) == 0)
        {
            return i;
        }
    }
    return -1;
}

ViStatus viOpenDefaultRM(ViSession *sesn)
{
    const char *path = getenv("VISA_STUB_RESOURCES");
    FILE *file = path == NULL ? NULL : fopen(path, "r");
    char line[1024];
    if (file == NULL)
    {
        return VI_ERROR_SYSTEM_ERROR;
    }
    resource_count = 0;
    while (resource_count < MAX_RESOURCES && fgets(line, sizeof line, file) != NULL)
    {
        struct resource *r = &resources[resource_count];
        r->model[0] = '\0';
        r->alias[0] = '\0';
        if (sscanf(line, "%255s %x %x %d %d %255s %255s",
                   r->name, &r->vendor, &r->product, &r->slot, &r->chassis, r->model, r->alias) >= 5)
        {
            resource_count++;
        }
    }
    fclose(file);
    *sesn = RESOURCE_MANAGER;
    return VI_SUCCESS;
}

ViStatus viFindRsrc(ViSession sesn, const char *expr, ViSession *findList, unsigned int *retCnt, char *desc)
{
    found_count = 0;
    found_next = 0;
    for (int i = 0; i < resource_count; i++)
    {
        if (matches(expr, resources[i].name))
        {
            found[found_count++] = i;
        }
    }
    if (found_count == 0)
    {
        return VI_ERROR_RSRC_NFOUND;
    }
    *findList = FIND_LIST;
    *retCnt = found_count;
    strcpy(desc, resources[found[found_next++]].name);
    return VI_SUCCESS;
}

ViStatus viFindNext(ViSession findList, char *desc)
{
    if (findList != FIND_LIST || found_next >= found_count)
    {
        return VI_ERROR_RSRC_NFOUND;
    }
    strcpy(desc, resources[found[found_next++]].name);
    return VI_SUCCESS;
}

ViStatus viOpen(ViSession sesn, const char *name, unsigned int mode, unsigned int timeout, ViSession *vi)
{
    int i = find_resource(name);
    if (i < 0)
    {
        return VI_ERROR_RSRC_NFOUND;
    }
    *vi = FIRST_INSTRUMENT + i;
    return VI_SUCCESS;
}

ViStatus viClose(ViSession vi)
{
    return VI_SUCCESS;
}

ViStatus viParseRsrcEx(ViSession sesn, const char *name, unsigned short *intfType, unsigned short *intfNum,
                       char *rsrcClass, char *expandedUnaliasedName, char *aliasIfExists)
{
    int i = find_resource(name);
    if (i < 0)
    {
        return VI_ERROR_RSRC_NFOUND;
    }
    if (strncasecmp(name, "PXI", 3) == 0)
    {
        *intfType = VI_INTF_PXI;
    }
    else if (strncasecmp(name, "USB", 3) == 0)
    {
        *intfType = VI_INTF_USB;
    }
    else
    {
        return VI_ERROR_INV_RSRC_NAME;
    }
    *intfNum = (unsigned short)atoi(name + 3);
    if (rsrcClass != NULL)
    {
        strcpy(rsrcClass, "INSTR");
    }
    if (expandedUnaliasedName != NULL)
    {
        strcpy(expandedUnaliasedName, resources[i].name);
    }
    if (aliasIfExists != NULL)
    {
        strcpy(aliasIfExists, resources[i].alias);
    }
    return VI_SUCCESS;
}

ViStatus viParseRsrc(ViSession sesn, const char *name, unsigned short *intfType, unsigned short *intfNum)
{
    return viParseRsrcEx(sesn, name, intfType, intfNum, NULL, NULL, NULL);
}

ViStatus viGetAttribute(ViSession vi, ViAttr attribute, void *state)
{
    struct resource *r;
    if (vi < FIRST_INSTRUMENT || vi >= FIRST_INSTRUMENT + (ViSession)resource_count)
    {
        return VI_ERROR_INV_OBJECT;
    }
    r = &resources[vi - FIRST_INSTRUMENT];
    switch (attribute)
    {
    case VI_ATTR_MANF_ID:
        *(unsigned short *)state = (unsigned short)r->vendor;
        return VI_SUCCESS;
    case VI_ATTR_MODEL_CODE:
        *(unsigned short *)state = (unsigned short)r->product;
        return VI_SUCCESS;
    case VI_ATTR_SLOT:
        *(short *)state = (short)r->slot;
        return VI_SUCCESS;
    case VI_ATTR_PXI_CHASSIS:
        *(short *)state = (short)r->chassis;
        return VI_SUCCESS;
    case VI_ATTR_MODEL_NAME:
        if (r->model[0] == '\0')
        {
            return VI_ERROR_NSUP_ATTR;
        }
        strcpy((char *)state, r->model);
        return VI_SUCCESS;
    default:
        return VI_ERROR_NSUP_ATTR;
    }
}
