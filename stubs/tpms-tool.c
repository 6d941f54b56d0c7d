/* Stand-in for the TPMS hand-held tool on USB HID (a device: a plain stand-in). It plays the tool
   on a pseudo-terminal until it is stopped: announced in the device list folder (devicelist.h),
   it answers each 65-byte output report with one 65-byte input report holding the next line of
   FILE after its report id, then empty reports once FILE is used up. On stopping, its entry goes.
   Usage: tpms-tool [--hwid HARDWARE_ID] FILE */
#define _GNU_SOURCE
#include <fcntl.h>
#include <signal.h>
#include <stdio.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>
#include "devicelist.h"

#define REPORT 65

static volatile sig_atomic_t stopping;

static void stop(int signal_number)
{
	stopping = 1;
}

int main(int argc, char **argv)
{
	const char *hardware_id = "HID\\VID_04D8&PID_003F&REV_0100";
	if (argc == 4 && strcmp(argv[1], "--hwid") == 0) {
		hardware_id = argv[2];
		argv += 2;
		argc -= 2;
	}
	FILE *data = argc == 2 ? fopen(argv[1], "r") : NULL;
	if (data == NULL) {
		fprintf(stderr, "usage: tpms-tool [--hwid HARDWARE_ID] FILE\n");
		return 2;
	}
	int master = posix_openpt(O_RDWR | O_NOCTTY);
	if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) {
		perror("posix_openpt");
		return 1;
	}
	const char *path = ptsname(master);
	/* Held open so the pair lives while the program has closed its ends; raw, so the reports
	   pass as bytes. */
	int slave = open(path, O_RDWR | O_NOCTTY);
	struct termios mode;
	tcgetattr(slave, &mode);
	cfmakeraw(&mode);
	tcsetattr(slave, TCSANOW, &mode);

	struct sigaction action = {0};
	action.sa_handler = stop;
	sigaction(SIGINT, &action, NULL);
	sigaction(SIGTERM, &action, NULL);

	/* Written aside and renamed, so the entry appears whole. */
	char entry[4096], draft[4096];
	snprintf(entry, sizeof(entry), "%s/tpms-tool-%d", device_list_dir(), (int)getpid());
	snprintf(draft, sizeof(draft), "%s/.tpms-tool-%d", device_list_dir(), (int)getpid());
	FILE *announce = fopen(draft, "w");
	if (announce == NULL) {
		perror(draft);
		return 1;
	}
	fprintf(announce, "%s\n%s\n", hardware_id, path);
	fclose(announce);
	rename(draft, entry);
	printf("%s on %s, listed as %s\n", hardware_id, path, entry);
	fflush(stdout);

	unsigned char request[REPORT];
	size_t got = 0;
	while (!stopping) {
		ssize_t n = read(master, request + got, REPORT - got);
		if (n <= 0)
			break;
		got += (size_t)n;
		if (got < REPORT)
			continue;
		got = 0;
		char answer[REPORT + 1] = {0};
		if (fgets(answer + 1, REPORT, data) != NULL)
			answer[1 + strcspn(answer + 1, "\r\n")] = '\0';
		write(master, answer, REPORT);
	}
	unlink(entry);
	close(slave);
	close(master);
	return 0;
}
