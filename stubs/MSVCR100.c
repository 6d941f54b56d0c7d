/* Stand-in for MSVCR100.dll. Linked against libc, this library hands libc's malloc, free, fopen,
   fwrite, fclose, strlen and the like on; it holds only the called functions that libc lacks or
   has in another form. */
#include <stdint.h>
#include <string.h>

char *_strdup(const char *s)
{
	return strdup(s);
}

/* The program passes UTF-16, where libc's wcsncmp compares 4-byte characters. */
int wcsncmp(const uint16_t *a, const uint16_t *b, size_t count)
{
	for (size_t i = 0; i < count; i++) {
		if (a[i] != b[i])
			return a[i] < b[i] ? -1 : 1;
		if (a[i] == 0)
			break;
	}
	return 0;
}
