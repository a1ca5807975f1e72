/* Stand-in for the maker's native cdifc.dll: the table of IFC property value types and the
 * check of a value against its type. Strings are UTF-16 (CharSet.Unicode). Kinds: 1 boolean,
 * 2 integer, 3 real, 4 string, 5 logical, 6 enumeration. */
#include <stdint.h>

static const struct { const char *name; int kind; int priority; } infos[] = {
    { "IfcLabel", 4, 1 }, { "IfcText", 4, 2 }, { "IfcIdentifier", 4, 3 }, { "IfcBoolean", 1, 4 },
    { "IfcLogical", 5, 5 }, { "IfcInteger", 2, 6 }, { "IfcReal", 3, 7 }, { "IfcLengthMeasure", 3, 8 },
    { "IfcAreaMeasure", 3, 9 }, { "IfcVolumeMeasure", 3, 10 }, { "IfcPropertyEnumeratedValue", 6, 11 },
};
#define COUNT ((int)(sizeof(infos) / sizeof(infos[0])))

static int equals(const uint16_t *w, const char *s)
{
    while (*s && *w == (uint16_t)*s) { w++; s++; }
    return *w == 0 && *s == 0;
}

int GetPropertyInfoSize(void) { return COUNT; }

int GetPropertyInfo(int index, int *type, uint16_t *name, int *priority)
{
    if (index < 0 || index >= COUNT)
        return 0;
    const char *s = infos[index].name;
    while (*s) *name++ = (uint16_t)*s++;
    *name = 0;
    *type = infos[index].kind;
    *priority = infos[index].priority;
    return 1;
}

/* Optional sign, digits, and (if decimals) one '.' or ',' followed by digits. */
static int is_number(const uint16_t *v, int decimals)
{
    int digits = 0;
    if (*v == '+' || *v == '-') v++;
    while (*v >= '0' && *v <= '9') { v++; digits++; }
    if (decimals && (*v == '.' || *v == ',') && digits) {
        v++;
        digits = 0;
        while (*v >= '0' && *v <= '9') { v++; digits++; }
    }
    return digits > 0 && *v == 0;
}

int IsPropertyValid(const uint16_t *type, const uint16_t *value)
{
    for (int i = 0; i < COUNT; i++) {
        if (!equals(type, infos[i].name))
            continue;
        switch (infos[i].kind) {
        case 1: return equals(value, "True") || equals(value, "False");
        case 5: return equals(value, "True") || equals(value, "False") || equals(value, "Unknown");
        case 2: return is_number(value, 0);
        case 3: return is_number(value, 1);
        default: return 1;
        }
    }
    return 0;
}
