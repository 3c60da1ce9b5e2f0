/* Stand-in for the Windows user32.dll calls that ZaldeNo.Skype makes (RegisterWindowMessageA,
 * PostMessageA and SendMessageA with WM_COPYDATA), built as libuser32.so for Mono.
 *
 * What the program sends to the Skype client goes over a loopback TCP socket to the client
 * stand-in (stubs/SkypeStandIn), on the port that SKYPE_STANDIN_PORT gives. What the stand-in
 * sends back is posted into the program's window as an X11 ClientMessage of type
 * "_SWF_PostMessageAtom", which Mono's Windows Forms hands to that window's WndProc.
 *
 * The wire, both ways, one message after another:
 *   POST <target> <message name> <wParam> <lParam>\n
 *   COPYDATA <target> <sender> <byte count>\n<the text's bytes>
 *
 * A ClientMessage carries its data as 32-bit values, so the COPYDATASTRUCT and its text are
 * mapped below 2 GiB, where a pointer fits in one (map_low).
 */
#include <X11/Xlib.h>
#include <arpa/inet.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/socket.h>
#include <unistd.h>

#define WM_COPYDATA 0x004A
#define FIRST_REGISTERED_MESSAGE 0xC000
#define MAX_REGISTERED_MESSAGES 0x4000
#define DEFAULT_PORT 33033
/* Where map_low looks for room, one step at a time. */
#define LOW_START 0x10000000UL
#define LOW_END 0x80000000UL
#define LOW_STEP 0x10000UL
/* Texts posted into the window stay allocated until this many later ones have come. */
#define KEPT_TEXTS 256

typedef struct {
    void *dwData;
    int cbData;
    void *lpData;
} COPYDATASTRUCT;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char *names[MAX_REGISTERED_MESSAGES];
static unsigned int name_count;
static int sock = -1;
static Display *display;
static XErrorHandler previous_handler;
static struct {
    void *address;
    size_t size;
} kept[KEPT_TEXTS];
static unsigned int kept_next;

unsigned int RegisterWindowMessageA(const char *name)
{
    unsigned int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < name_count && strcmp(names[i], name) != 0; i++)
        ;
    if (i == name_count && name_count < MAX_REGISTERED_MESSAGES)
        names[name_count++] = strdup(name);
    pthread_mutex_unlock(&lock);
    return i < name_count ? FIRST_REGISTERED_MESSAGE + i : 0;
}

/* A window that closed before its message came is no fault of the program's. */
static int on_x_error(Display *d, XErrorEvent *error)
{
    if (d == display)
        return 0;
    return previous_handler ? previous_handler(d, error) : 0;
}

static void post(long window, long message, long wparam, long lparam)
{
    XEvent event;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = window;
    event.xclient.data.l[1] = message;
    event.xclient.data.l[2] = wparam;
    event.xclient.data.l[3] = lparam;
    XSendEvent(display, window, False, 0, &event);
    XSync(display, False);
}

/* Maps size bytes at the first free hint below LOW_END; MAP_FIXED_NOREPLACE refuses a hint whose
 * range is taken, and a kernel that takes the flag only as a hint may map elsewhere. */
static void *map_low(size_t size)
{
    unsigned long hint;
    for (hint = LOW_START; hint + size <= LOW_END; hint += LOW_STEP) {
        void *address = mmap((void *)hint, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (address == (void *)hint)
            return address;
        if (address != MAP_FAILED)
            munmap(address, size);
    }
    return MAP_FAILED;
}

/* Reads what the stand-in sends and posts each message into its window. */
static void *reader(void *arg)
{
    FILE *in = fdopen((int)(long)arg, "r");
    char line[512], name[256];
    long target, first, second;

    if (display == NULL) {
        display = XOpenDisplay(NULL);
        previous_handler = XSetErrorHandler(on_x_error);
    }
    while (display != NULL && fgets(line, sizeof line, in) != NULL) {
        if (sscanf(line, "POST %ld %255s %ld %ld", &target, name, &first, &second) == 4) {
            post(target, RegisterWindowMessageA(name), first, second);
        } else if (sscanf(line, "COPYDATA %ld %ld %ld", &target, &first, &second) == 3 && second >= 0) {
            size_t size = sizeof(COPYDATASTRUCT) + second + 1;
            COPYDATASTRUCT *data = map_low(size);
            char *text = (char *)(data + 1);
            if (data == MAP_FAILED)
                break;
            if (fread(text, 1, second, in) != (size_t)second) {
                munmap(data, size);
                break;
            }
            text[second] = '\0';
            data->dwData = NULL;
            data->cbData = second + 1;
            data->lpData = text;
            if (kept[kept_next].address != NULL)
                munmap(kept[kept_next].address, kept[kept_next].size);
            kept[kept_next].address = data;
            kept[kept_next].size = size;
            kept_next = (kept_next + 1) % KEPT_TEXTS;
            post(target, WM_COPYDATA, first, (long)data);
        }
    }
    fclose(in);
    pthread_mutex_lock(&lock);
    close(sock);
    sock = -1;
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Connects to the stand-in unless connected already; called with the lock held. */
static int connected(void)
{
    struct sockaddr_in address;
    const char *port = getenv("SKYPE_STANDIN_PORT");
    pthread_t thread;
    int fd;

    if (sock >= 0)
        return 1;
    memset(&address, 0, sizeof address);
    address.sin_family = AF_INET;
    address.sin_port = htons(port != NULL ? atoi(port) : DEFAULT_PORT);
    address.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&address, sizeof address) != 0) {
        if (fd >= 0)
            close(fd);
        return 0;
    }
    sock = fd;
    pthread_create(&thread, NULL, reader, (void *)(long)dup(fd));
    pthread_detach(thread);
    return 1;
}

static int send_all(const char *data, size_t length)
{
    while (length > 0) {
        ssize_t sent = send(sock, data, length, MSG_NOSIGNAL);
        if (sent <= 0)
            return 0;
        data += sent;
        length -= sent;
    }
    return 1;
}

/* Only registered messages reach the client. A broadcast that no window takes still counts as
 * posted, as on Windows. */
int PostMessageA(int window, unsigned int message, unsigned int wparam, int lparam)
{
    char header[512];
    int posted = 0;
    pthread_mutex_lock(&lock);
    if (message >= FIRST_REGISTERED_MESSAGE && message < FIRST_REGISTERED_MESSAGE + name_count) {
        posted = 1;
        if (connected()) {
            snprintf(header, sizeof header, "POST %d %s %u %d\n", window, names[message - FIRST_REGISTERED_MESSAGE], wparam, lparam);
            send_all(header, strlen(header));
        }
    }
    pthread_mutex_unlock(&lock);
    return posted;
}

/* Carries WM_COPYDATA to the client; the text is cbData bytes with the closing NUL. */
long SendMessageA(long window, int message, long wparam, const COPYDATASTRUCT *data)
{
    char header[128];
    long sent = 0;
    int length;
    if (message != WM_COPYDATA)
        return 0;
    length = data->cbData > 0 ? data->cbData - 1 : 0;
    pthread_mutex_lock(&lock);
    if (connected()) {
        snprintf(header, sizeof header, "COPYDATA %ld %ld %d\n", window, wparam, length);
        sent = send_all(header, strlen(header)) && send_all(data->lpData, length);
    }
    pthread_mutex_unlock(&lock);
    return sent;
}
