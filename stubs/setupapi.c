/* Stand-in for setupapi.dll: the SetupDi calls of the program, over the device list folder
   (devicelist.h), in the struct layouts that the program declares. Every listed device is a HID
   device with one interface. */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include "devicelist.h"

#define MAX_DEVICES 64

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID ClassGuid; uint32_t DevInst; uintptr_t Reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;

typedef struct { char hardware_id[256]; char path[256]; } device;
typedef struct { int count; device devices[MAX_DEVICES]; } device_set;

/* Reads the present devices; a missing folder is an empty set. */
void *SetupDiGetClassDevsW(const GUID *class_guid, const uint16_t *enumerator, void *parent, uint32_t flags)
{
	device_set *set = calloc(1, sizeof(device_set));
	const char *dir = device_list_dir();
	DIR *folder = opendir(dir);
	struct dirent *entry;
	while (folder != NULL && set->count < MAX_DEVICES && (entry = readdir(folder)) != NULL) {
		char name[4096];
		if (entry->d_name[0] == '.')
			continue;
		snprintf(name, sizeof(name), "%s/%s", dir, entry->d_name);
		FILE *file = fopen(name, "r");
		if (file == NULL)
			continue;
		device *d = &set->devices[set->count];
		if (fgets(d->hardware_id, sizeof(d->hardware_id), file) && fgets(d->path, sizeof(d->path), file)) {
			d->hardware_id[strcspn(d->hardware_id, "\r\n")] = '\0';
			d->path[strcspn(d->path, "\r\n")] = '\0';
			set->count++;
		}
		fclose(file);
	}
	if (folder != NULL)
		closedir(folder);
	return set;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
	free(set);
	return 1;
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, SP_DEVINFO_DATA *data)
{
	if ((int)index >= ((device_set *)set)->count) {
		errno = 259; /* ERROR_NO_MORE_ITEMS */
		return 0;
	}
	data->DevInst = index;
	return 1;
}

/* With a device, its one interface; without, the index counts devices. */
int SetupDiEnumDeviceInterfaces(void *set, SP_DEVINFO_DATA *info, const GUID *class_guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
	uint32_t d = info != NULL ? (index == 0 ? info->DevInst : UINT32_MAX) : index;
	if (d >= (uint32_t)((device_set *)set)->count) {
		errno = 259;
		return 0;
	}
	data->InterfaceClassGuid = *class_guid;
	data->Flags = 1; /* SPINT_ACTIVE */
	data->Reserved = d;
	return 1;
}

/* Writes s as UTF-16 with its terminator and returns the bytes that takes. */
static uint32_t to_utf16(const char *s, uint8_t *out)
{
	uint32_t n = 0;
	do {
		if (out != NULL) {
			out[2 * n] = (uint8_t)*s;
			out[2 * n + 1] = 0;
		}
		n++;
	} while (*s++ != '\0');
	return 2 * n;
}

/* SPDRP_HARDWAREID (1) as a multi-string: the ID, then an empty string. */
int SetupDiGetDeviceRegistryPropertyW(void *set, SP_DEVINFO_DATA *info, uint32_t property, uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
	const char *id = ((device_set *)set)->devices[info->DevInst].hardware_id;
	uint32_t needed = to_utf16(id, NULL) + 2;
	if (property != 1) {
		errno = 13; /* ERROR_INVALID_DATA */
		return 0;
	}
	if (type != NULL)
		*type = 7; /* REG_MULTI_SZ */
	if (required != NULL)
		*required = needed;
	if (buffer == NULL || size < needed) {
		errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
		return 0;
	}
	to_utf16(id, buffer);
	buffer[needed - 2] = buffer[needed - 1] = 0;
	return 1;
}

/* The size field, then the UTF-16 path from offset 4. */
int SetupDiGetDeviceInterfaceDetailW(void *set, SP_DEVICE_INTERFACE_DATA *data, uint8_t *detail, uint32_t size, uint32_t *required, SP_DEVINFO_DATA *info)
{
	const char *path = ((device_set *)set)->devices[data->Reserved].path;
	uint32_t needed = 4 + to_utf16(path, NULL);
	if (required != NULL)
		*required = needed;
	if (detail == NULL || size < needed) {
		errno = 122;
		return 0;
	}
	to_utf16(path, detail + 4);
	if (info != NULL)
		info->DevInst = (uint32_t)data->Reserved;
	return 1;
}
