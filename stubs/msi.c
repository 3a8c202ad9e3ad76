/*
 * Stand-in for Windows Installer's native msi.dll, so that the real
 * Microsoft.Deployment.WindowsInstaller assembly can run the custom actions on Linux.
 * It is not Windows Installer: it keeps each session's property table, answers that the
 * session is an immediate action, keeps a record's string, and prints each logged message
 * and each property change on standard output. Only the functions that Session's property
 * get/set and Session.Log call are here.
 * Build: gcc -shared -fPIC -o msi.dll msi.c (beside Microsoft.Deployment.WindowsInstaller.dll).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t WCHAR;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define RECORD_HANDLE_BASE 0x10000000

struct property {
    int hInstall;
    WCHAR *name;
    WCHAR *value;
    struct property *next;
};

struct record {
    int hRecord;
    unsigned int cFields;
    WCHAR *text;
    struct record *next;
};

static const WCHAR empty[] = { 0 };
static struct property *properties;
static struct record *records;
static int nextRecordHandle = RECORD_HANDLE_BASE;

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static WCHAR *wdup(const WCHAR *s)
{
    size_t n = (wlen(s) + 1) * sizeof(WCHAR);
    WCHAR *copy = malloc(n);
    memcpy(copy, s, n);
    return copy;
}

static int weq(const WCHAR *a, const WCHAR *b)
{
    while (*a && *a == *b) {
        a++;
        b++;
    }
    return *a == *b;
}

/* Writes a UTF-16 string to standard output as UTF-8. */
static void wprint(const WCHAR *s)
{
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) {
            putchar(c);
        } else if (c < 0x800) {
            putchar(0xC0 | c >> 6);
            putchar(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            putchar(0xE0 | c >> 12);
            putchar(0x80 | (c >> 6 & 0x3F));
            putchar(0x80 | (c & 0x3F));
        } else {
            putchar(0xF0 | c >> 18);
            putchar(0x80 | (c >> 12 & 0x3F));
            putchar(0x80 | (c >> 6 & 0x3F));
            putchar(0x80 | (c & 0x3F));
        }
    }
}

static struct property *findProperty(int hInstall, const WCHAR *szName)
{
    struct property *p;
    for (p = properties; p; p = p->next)
        if (p->hInstall == hInstall && weq(p->name, szName))
            return p;
    return NULL;
}

static struct record *findRecord(int hRecord)
{
    struct record *r;
    for (r = records; r; r = r->next)
        if (r->hRecord == hRecord)
            return r;
    return NULL;
}

/* An unset property reads as empty. A buffer without room for the value and its null gets
 * ERROR_MORE_DATA and the value's length in *pcchValueBuf. */
unsigned int MsiGetPropertyW(int hInstall, const WCHAR *szName, WCHAR *szValueBuf, unsigned int *pcchValueBuf)
{
    struct property *p = findProperty(hInstall, szName);
    const WCHAR *value = p ? p->value : empty;
    size_t n = wlen(value);

    if (szValueBuf == NULL || *pcchValueBuf <= n) {
        *pcchValueBuf = (unsigned int)n;
        return szValueBuf == NULL ? ERROR_SUCCESS : ERROR_MORE_DATA;
    }
    memcpy(szValueBuf, value, (n + 1) * sizeof(WCHAR));
    *pcchValueBuf = (unsigned int)n;
    return ERROR_SUCCESS;
}

unsigned int MsiSetPropertyW(int hInstall, const WCHAR *szName, const WCHAR *szValue)
{
    struct property *p;

    if (szName == NULL || szName[0] == 0)
        return ERROR_INVALID_PARAMETER;
    p = findProperty(hInstall, szName);
    if (szValue == NULL)
        szValue = empty;
    if (p == NULL) {
        p = calloc(1, sizeof *p);
        p->hInstall = hInstall;
        p->name = wdup(szName);
        p->next = properties;
        properties = p;
    } else {
        free(p->value);
    }
    p->value = wdup(szValue);

    printf("Property(%d): ", hInstall);
    wprint(szName);
    putchar('=');
    wprint(szValue);
    putchar('\n');
    fflush(stdout);
    return ERROR_SUCCESS;
}

/* Every session here is an immediate action: no run mode is on. */
int MsiGetMode(int hInstall, unsigned int iRunMode)
{
    (void)hInstall;
    (void)iRunMode;
    return 0;
}

int MsiCreateRecord(unsigned int cParams)
{
    struct record *r = calloc(1, sizeof *r);
    r->hRecord = nextRecordHandle++;
    r->cFields = cParams;
    r->next = records;
    records = r;
    return r->hRecord;
}

unsigned int MsiRecordGetFieldCount(int hRecord)
{
    struct record *r = findRecord(hRecord);
    return r ? r->cFields : (unsigned int)-1;
}

/* Keeps the string of field 0, the one that a message prints. */
unsigned int MsiRecordSetStringW(int hRecord, unsigned int iField, const WCHAR *szValue)
{
    struct record *r = findRecord(hRecord);

    if (r == NULL)
        return ERROR_INVALID_HANDLE;
    if (iField > r->cFields)
        return ERROR_INVALID_PARAMETER;
    if (iField == 0) {
        free(r->text);
        r->text = wdup(szValue ? szValue : empty);
    }
    return ERROR_SUCCESS;
}

int MsiProcessMessage(int hInstall, unsigned int eMessageType, int hRecord)
{
    struct record *r = findRecord(hRecord);

    (void)eMessageType;
    if (r == NULL)
        return -1;
    printf("Log(%d): ", hInstall);
    if (r->text)
        wprint(r->text);
    putchar('\n');
    fflush(stdout);
    return 1;
}

unsigned int MsiCloseHandle(int hAny)
{
    struct record **link;
    for (link = &records; *link; link = &(*link)->next) {
        if ((*link)->hRecord == hAny) {
            struct record *r = *link;
            *link = r->next;
            free(r->text);
            free(r);
            return ERROR_SUCCESS;
        }
    }
    return ERROR_SUCCESS;
}
