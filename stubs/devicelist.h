/* Stand-in for the Windows device tree: the device list folder that the TPMS tool stand-in
   (tpms-tool.c) announces itself in, read by setupapi.c and watched by user32.c. One file per
   present device: its hardware ID on the first line, its device path on the second. */
#include <stdlib.h>
#include <sys/stat.h>

static const char *device_list_dir(void)
{
	const char *dir = getenv("TPMS_DEVICE_DIR");
	if (dir == NULL || *dir == '\0')
		dir = "/tmp/tpms-devices";
	mkdir(dir, 0777);
	return dir;
}
