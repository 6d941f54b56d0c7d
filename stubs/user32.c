/* Stand-in for user32.dll: RegisterDeviceNotification watches the device list folder
   (devicelist.h) and, on each change, posts WM_DEVICECHANGE to the registered window the way
   Mono's X11 driver takes a posted message: a ClientMessage of type _SWF_PostMessageAtom with
   hwnd, message, wParam and lParam. */
#include <X11/Xlib.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <sys/inotify.h>
#include <unistd.h>
#include "devicelist.h"

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004

static void post_device_change(Display *display, Window window, long event)
{
	XEvent message = {0};
	message.xclient.type = ClientMessage;
	message.xclient.window = window;
	message.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
	message.xclient.format = 32;
	message.xclient.data.l[0] = (long)window;
	message.xclient.data.l[1] = WM_DEVICECHANGE;
	message.xclient.data.l[2] = event;
	XSendEvent(display, window, False, NoEventMask, &message);
	XFlush(display);
}

/* Entries appear by rename and go by unlink; names starting with '.' are half-written ones. The
   watch ends with the window, as the registration does on Windows. */
static void *watch(void *recipient)
{
	Display *display = XOpenDisplay(NULL);
	int watcher = inotify_init();
	char events[4096] __attribute__((aligned(8)));
	ssize_t length;
	XEvent gone;
	if (display == NULL)
		return NULL;
	XSelectInput(display, (Window)(uintptr_t)recipient, StructureNotifyMask);
	XFlush(display);
	inotify_add_watch(watcher, device_list_dir(), IN_CREATE | IN_MOVED_TO | IN_DELETE | IN_MOVED_FROM);
	struct pollfd sources[2] = {{watcher, POLLIN, 0}, {ConnectionNumber(display), POLLIN, 0}};
	while (poll(sources, 2, -1) > 0) {
		if (XCheckTypedWindowEvent(display, (Window)(uintptr_t)recipient, DestroyNotify, &gone))
			break;
		if (!(sources[0].revents & POLLIN))
			continue;
		if ((length = read(watcher, events, sizeof(events))) <= 0)
			break;
		for (char *p = events; p < events + length; p += sizeof(struct inotify_event) + ((struct inotify_event *)p)->len) {
			struct inotify_event *event = (struct inotify_event *)p;
			if (event->len == 0 || event->name[0] == '.')
				continue;
			post_device_change(display, (Window)(uintptr_t)recipient,
				(event->mask & (IN_CREATE | IN_MOVED_TO)) ? DBT_DEVICEARRIVAL : DBT_DEVICEREMOVECOMPLETE);
		}
	}
	close(watcher);
	XCloseDisplay(display);
	return NULL;
}

void *RegisterDeviceNotificationW(void *recipient, void *filter, uint32_t flags)
{
	pthread_t thread;
	if (pthread_create(&thread, NULL, watch, recipient) != 0)
		return NULL;
	pthread_detach(thread);
	return (void *)(uintptr_t)thread;
}
