/*
 * Stand-in for the Windows functions that PicShrinkAutoPlayExt's handler calls: user32's
 * RegisterClipboardFormatW, shell32's DragQueryFileW and ole32's ReleaseStgMedium. ShellStubs.targets builds
 * it with gcc into libshellstubs.so, and PicShrinkAutoPlayExt.dll.config maps user32.dll, shell32.dll and
 * ole32.dll to it under Mono.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

/* The head of a CF_HDROP block; the names follow at pFiles, each ended by a null, and one more null. */
typedef struct
{
	uint32_t pFiles;
	int32_t x, y;
	int32_t fNC, fWide;
} DROPFILES;

/* A storage medium as Mono marshals ComTypes.STGMEDIUM: the object that releases it, if any, then its TYMED
 * and its handle (Windows puts that object last). */
typedef struct
{
	void **pUnkForRelease;
	uint32_t tymed;
	void *handle;
} STGMEDIUM;

static WCHAR **registered_formats;
static unsigned int registered_count;

static size_t wide_length(const WCHAR *text)
{
	size_t length = 0;
	while (text[length])
		length++;
	return length;
}

static int wide_equal(const WCHAR *a, const WCHAR *b)
{
	while (*a && *a == *b)
		a++, b++;
	return *a == *b;
}

/* A new name gets its own id from 0xC000 up; a name seen before gets its old id. */
unsigned int RegisterClipboardFormatW(const WCHAR *format)
{
	unsigned int i;
	size_t size;
	for (i = 0; i < registered_count; i++)
		if (wide_equal(registered_formats[i], format))
			return 0xC000 + i;
	size = (wide_length(format) + 1) * sizeof(WCHAR);
	registered_formats = realloc(registered_formats, (registered_count + 1) * sizeof(WCHAR *));
	registered_formats[registered_count] = memcpy(malloc(size), format, size);
	return 0xC000 + registered_count++;
}

static WCHAR name_char(const char *names, size_t index, int wide)
{
	return wide ? ((const WCHAR *)names)[index] : (unsigned char)names[index];
}

/* With iFile 0xFFFFFFFF the number of names; else the length of name iFile, copied into
 * lpszFile (when given) cut to cch characters with its null. */
unsigned int DragQueryFileW(const void *hDrop, unsigned int iFile, WCHAR *lpszFile, unsigned int cch)
{
	const DROPFILES *drop = hDrop;
	const char *names = (const char *)hDrop + drop->pFiles;
	unsigned int index = 0;
	size_t start = 0, length, i;
	for (;;)
	{
		length = 0;
		while (name_char(names, start + length, drop->fWide))
			length++;
		if (length == 0)
			return iFile == 0xFFFFFFFF ? index : 0;
		if (index == iFile)
			break;
		index++;
		start += length + 1;
	}
	if (lpszFile == NULL)
		return length;
	if (cch == 0)
		return 0;
	if (length > cch - 1)
		length = cch - 1;
	for (i = 0; i < length; i++)
		lpszFile[i] = name_char(names, start + i, drop->fWide);
	lpszFile[length] = 0;
	return length;
}

/* An HGLOBAL (Mono's AllocHGlobal is malloc) is freed, unless an object releases the medium: then its
 * IUnknown::Release, the third entry of its vtable, is called. */
void ReleaseStgMedium(STGMEDIUM *medium)
{
	if (medium->pUnkForRelease)
		((unsigned long (*)(void *))((void **)*medium->pUnkForRelease)[2])(medium->pUnkForRelease);
	else if (medium->tymed == 1)
		free(medium->handle);
}
