/*
 * Stands in for FindMimeFromData of Windows' urlmon.dll: finds a MIME type from the first bytes
 * of a file, with the type names Windows gives. Mono reaches it through the dllmap of
 * "urlmon.dll" in OutlookAddIn1.dll.config.
 *
 * The type comes back as a UTF-16 string that the caller frees with Marshal.FreeCoTaskMem,
 * which is free() under Mono on Linux, so it is allocated with malloc().
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0u
#define E_INVALIDARG 0x80070057u
#define E_OUTOFMEMORY 0x8007000Eu

static int starts_with(const unsigned char *buffer, uint32_t size, const char *magic, uint32_t length)
{
    return size >= length && memcmp(buffer, magic, length) == 0;
}

/* Text when every byte is printable, tab, line break or form feed (bytes from 0x80 count as
 * text too). The NUL bytes at the end are the caller's padding of a short file. */
static int is_text(const unsigned char *buffer, uint32_t size)
{
    while (size > 0 && buffer[size - 1] == 0)
        size--;
    if (size == 0)
        return 0;
    for (uint32_t i = 0; i < size; i++) {
        unsigned char c = buffer[i];
        if (c < 0x20 && c != '\t' && c != '\n' && c != '\r' && c != '\f')
            return 0;
        if (c == 0x7f)
            return 0;
    }
    return 1;
}

static const char *sniff(const unsigned char *buffer, uint32_t size)
{
    if (starts_with(buffer, size, "%PDF", 4))
        return "application/pdf";
    if (starts_with(buffer, size, "\x89PNG\r\n\x1a\n", 8))
        return "image/x-png";
    if (starts_with(buffer, size, "\xff\xd8\xff", 3))
        return "image/pjpeg";
    if (starts_with(buffer, size, "GIF87a", 6) || starts_with(buffer, size, "GIF89a", 6))
        return "image/gif";
    if (starts_with(buffer, size, "PK\x03\x04", 4) || starts_with(buffer, size, "PK\x05\x06", 4))
        return "application/x-zip-compressed";
    if (is_text(buffer, size))
        return "text/plain";
    return "application/octet-stream";
}

uint32_t FindMimeFromData(uint32_t pBC, const char *pwzUrl, const unsigned char *pBuffer, uint32_t cbSize,
                          const char *pwzMimeProposed, uint32_t dwMimeFlags, uint16_t **ppwzMimeOut,
                          uint32_t dwReserved)
{
    (void)pBC;
    (void)pwzUrl;
    (void)pwzMimeProposed;
    (void)dwMimeFlags;
    (void)dwReserved;
    if (ppwzMimeOut == NULL || (pBuffer == NULL && cbSize > 0))
        return E_INVALIDARG;
    *ppwzMimeOut = NULL;

    const char *mime = sniff(pBuffer, pBuffer == NULL ? 0 : cbSize);
    size_t length = strlen(mime);
    uint16_t *result = malloc((length + 1) * sizeof(uint16_t));
    if (result == NULL)
        return E_OUTOFMEMORY;
    for (size_t i = 0; i <= length; i++)
        result[i] = (unsigned char)mime[i];
    *ppwzMimeOut = result;
    return S_OK;
}
