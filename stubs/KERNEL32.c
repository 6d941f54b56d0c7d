/* Stand-in for KERNEL32.dll: the file calls that the program makes on the tool's device path, on
   the POSIX calls. A handle is the file descriptor; INVALID_HANDLE_VALUE is -1. Mono takes the
   last error from errno, so a success leaves it at 0. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <unistd.h>

#define GENERIC_WRITE 0x40000000u

void *CreateFileW(const uint16_t *path, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
	char name[4096];
	size_t n = 0;
	/* The device paths are ASCII; anything wider is cut to its low byte. */
	while (path[n] != 0 && n < sizeof(name) - 1) {
		name[n] = (char)path[n];
		n++;
	}
	name[n] = '\0';
	int fd = open(name, ((access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY) | O_NOCTTY);
	if (fd < 0)
		return (void *)(intptr_t)-1;
	errno = 0;
	return (void *)(intptr_t)fd;
}

/* One report: reads until count bytes came or the device is gone. */
int ReadFile(void *handle, void *buffer, uint32_t count, uint32_t *done, void *overlapped)
{
	uint32_t total = 0;
	while (total < count) {
		ssize_t n = read((int)(intptr_t)handle, (char *)buffer + total, count - total);
		if (n <= 0)
			break;
		total += (uint32_t)n;
	}
	if (done != NULL)
		*done = total;
	return total == count;
}

int WriteFile(void *handle, const void *buffer, uint32_t count, uint32_t *done, void *overlapped)
{
	uint32_t total = 0;
	while (total < count) {
		ssize_t n = write((int)(intptr_t)handle, (const char *)buffer + total, count - total);
		if (n <= 0)
			break;
		total += (uint32_t)n;
	}
	if (done != NULL)
		*done = total;
	return total == count;
}

int CloseHandle(void *handle)
{
	return close((int)(intptr_t)handle) == 0;
}
