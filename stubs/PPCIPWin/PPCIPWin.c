/*
 * Stand-in for PPCIPWin.dll, the native room-connection library. Built as libPPCIPWin.so and
 * found by Mono through the <dllmap> in RealPresenceContent.exe.config.
 *
 * Each call is one request on the room's line protocol (TCP 3232 on the room's address, UTF-8
 * lines ending in "\n", fields separated by "\t"). One connection to one room at a time: the
 * connect starts a reader thread, which reports the room's answers and its later notices
 * through the event callback given to PPCIPConnect.
 */
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include <sys/socket.h>
#include <unistd.h>

#define PPCIP_PORT 3232
#define CONNECT_TIMEOUT_MS 3000
#define ANSWER_TIMEOUT_MS 5000
#define CLOSE_TIMEOUT_MS 3000
#define SLICE_MS 100
#define LINE_MAX_LEN 1024

/* Events given to the event callback. */
#define PPCIP_EVENT_CONNECTED 1      /* text: the room's name */
#define PPCIP_EVENT_CONNECT_FAILED 2 /* code: one of the PPCIP_ERROR_ codes */
#define PPCIP_EVENT_DISCONNECTED 3
#define PPCIP_EVENT_PLAYING 4
#define PPCIP_EVENT_STOPPED 5
#define PPCIP_EVENT_COVERED 6
#define PPCIP_EVENT_ENDED 7
#define PPCIP_EVENT_ZOOMED 8

/* Why a connect failed. */
#define PPCIP_ERROR_CONNECT_FAILED 1
#define PPCIP_ERROR_FAREND_BUSY 2
#define PPCIP_ERROR_INCORRECT_VERSION 3
#define PPCIP_ERROR_INVALID_PASSWORD 4
#define PPCIP_ERROR_UNKNOWN 5
#define PPCIP_ERROR_CANCELLED 6

typedef void (*PPCIPSysNameCB)(const char *rawSysname, const char *ip);
typedef void (*PPCIPEventCB)(int eventId, int code, const char *text);

struct session
{
    char ip[64];
    char request[LINE_MAX_LEN];
    PPCIPEventCB callback;
    int sock;
    volatile int connected;
    volatile int cancelled;
    volatile int closing;
    char buffer[LINE_MAX_LEN];
    size_t buffered;
};

struct sysname_reply
{
    char ip[64];
    char name[LINE_MAX_LEN];
    PPCIPSysNameCB callback;
};

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static struct session *g_current = NULL;

/* Opens a TCP connection to the room, giving up after timeoutMs or when *cancelled is set. */
static int open_room_socket(const char *ip, int timeoutMs, volatile int *cancelled)
{
    struct sockaddr_in addr;
    memset(&addr, 0, sizeof(addr));
    addr.sin_family = AF_INET;
    addr.sin_port = htons(PPCIP_PORT);
    if (inet_pton(AF_INET, ip, &addr.sin_addr) != 1)
    {
        return -1;
    }

    int sock = socket(AF_INET, SOCK_STREAM, 0);
    if (sock < 0)
    {
        return -1;
    }
    int flags = fcntl(sock, F_GETFL, 0);
    fcntl(sock, F_SETFL, flags | O_NONBLOCK);
    if (connect(sock, (struct sockaddr *)&addr, sizeof(addr)) != 0 && errno != EINPROGRESS)
    {
        close(sock);
        return -1;
    }

    for (int waited = 0; waited < timeoutMs; waited += SLICE_MS)
    {
        if (cancelled != NULL && *cancelled)
        {
            break;
        }
        struct pollfd pfd = { sock, POLLOUT, 0 };
        int ready = poll(&pfd, 1, SLICE_MS);
        if (ready > 0)
        {
            int error = 0;
            socklen_t len = sizeof(error);
            getsockopt(sock, SOL_SOCKET, SO_ERROR, &error, &len);
            if (error != 0)
            {
                break;
            }
            fcntl(sock, F_SETFL, flags);
            return sock;
        }
        if (ready < 0 && errno != EINTR)
        {
            break;
        }
    }
    close(sock);
    return -1;
}

static int send_line(int sock, const char *line)
{
    size_t len = strlen(line);
    size_t sent = 0;
    while (sent < len)
    {
        ssize_t n = send(sock, line + sent, len - sent, MSG_NOSIGNAL);
        if (n <= 0)
        {
            return -1;
        }
        sent += (size_t)n;
    }
    return 0;
}

/*
 * Reads one line (without its "\n") into line. Waits at most timeoutMs (forever when negative),
 * stops early when *cancelled is set. Returns 0 on a line, -1 on end, error, timeout or cancel.
 */
static int read_line(int sock, char *buffer, size_t *buffered, char *line, int timeoutMs, volatile int *cancelled)
{
    int waited = 0;
    for (;;)
    {
        char *end = memchr(buffer, '\n', *buffered);
        if (end != NULL)
        {
            size_t len = (size_t)(end - buffer);
            memcpy(line, buffer, len);
            line[len] = '\0';
            if (len > 0 && line[len - 1] == '\r')
            {
                line[len - 1] = '\0';
            }
            *buffered -= len + 1;
            memmove(buffer, end + 1, *buffered);
            return 0;
        }
        if (*buffered >= LINE_MAX_LEN - 1 || (cancelled != NULL && *cancelled))
        {
            return -1;
        }
        if (timeoutMs >= 0 && waited >= timeoutMs)
        {
            return -1;
        }

        struct pollfd pfd = { sock, POLLIN, 0 };
        int ready = poll(&pfd, 1, SLICE_MS);
        waited += SLICE_MS;
        if (ready < 0 && errno != EINTR)
        {
            return -1;
        }
        if (ready > 0)
        {
            ssize_t n = recv(sock, buffer + *buffered, LINE_MAX_LEN - 1 - *buffered, 0);
            if (n <= 0)
            {
                return -1;
            }
            *buffered += (size_t)n;
        }
    }
}

static int connect_error_of(const char *answer)
{
    if (strcmp(answer, "BUSY") == 0)
    {
        return PPCIP_ERROR_FAREND_BUSY;
    }
    if (strcmp(answer, "AUTH_REQUIRED") == 0)
    {
        return PPCIP_ERROR_INVALID_PASSWORD;
    }
    if (strcmp(answer, "VERSION") == 0)
    {
        return PPCIP_ERROR_INCORRECT_VERSION;
    }
    return PPCIP_ERROR_UNKNOWN;
}

/*
 * Drops the session from the library, closes its socket and frees it. Called after the session's
 * last event was delivered, so a next connect never overtakes it.
 */
static void end_session(struct session *s)
{
    pthread_mutex_lock(&g_lock);
    if (g_current == s)
    {
        g_current = NULL;
    }
    if (s->sock >= 0)
    {
        close(s->sock);
        s->sock = -1;
    }
    pthread_mutex_unlock(&g_lock);
    free(s);
}

/* Marks the session as ending before its last event, so that a next connect waits for it. */
static void mark_ending(struct session *s)
{
    pthread_mutex_lock(&g_lock);
    s->closing = 1;
    pthread_mutex_unlock(&g_lock);
}

/* The reader thread of one connection: connects, reports the answer, then every notice. */
static void *session_main(void *arg)
{
    struct session *s = (struct session *)arg;
    PPCIPEventCB callback = s->callback;
    char line[LINE_MAX_LEN];

    int sock = open_room_socket(s->ip, CONNECT_TIMEOUT_MS, &s->cancelled);
    pthread_mutex_lock(&g_lock);
    s->sock = sock;
    pthread_mutex_unlock(&g_lock);

    if (sock < 0 || send_line(sock, s->request) != 0
        || read_line(sock, s->buffer, &s->buffered, line, ANSWER_TIMEOUT_MS, &s->cancelled) != 0)
    {
        int code = s->cancelled ? PPCIP_ERROR_CANCELLED : PPCIP_ERROR_CONNECT_FAILED;
        mark_ending(s);
        callback(PPCIP_EVENT_CONNECT_FAILED, code, "");
        end_session(s);
        return NULL;
    }

    if (strncmp(line, "CONNECTED\t", 10) != 0)
    {
        int code = s->cancelled ? PPCIP_ERROR_CANCELLED : connect_error_of(line);
        mark_ending(s);
        callback(PPCIP_EVENT_CONNECT_FAILED, code, "");
        end_session(s);
        return NULL;
    }

    pthread_mutex_lock(&g_lock);
    s->connected = 1;
    int cancelled = s->cancelled;
    pthread_mutex_unlock(&g_lock);
    if (cancelled)
    {
        /* Cancelled while the room was answering: leave the room again at once. */
        send_line(sock, "DISCONNECT\n");
        mark_ending(s);
        callback(PPCIP_EVENT_CONNECT_FAILED, PPCIP_ERROR_CANCELLED, "");
        end_session(s);
        return NULL;
    }
    callback(PPCIP_EVENT_CONNECTED, 0, line + 10);

    /* Notices until the room closes; after a disconnect request the room gets a bounded wait. */
    for (;;)
    {
        int timeout = s->closing ? CLOSE_TIMEOUT_MS : -1;
        if (read_line(sock, s->buffer, &s->buffered, line, timeout, &s->closing) != 0)
        {
            if (!s->closing)
            {
                break;
            }
            /* Disconnect was asked for while waiting: wait for the room's answer. */
            if (read_line(sock, s->buffer, &s->buffered, line, CLOSE_TIMEOUT_MS, NULL) != 0)
            {
                break;
            }
        }

        if (strcmp(line, "PLAYING") == 0)
        {
            callback(PPCIP_EVENT_PLAYING, 0, "");
        }
        else if (strcmp(line, "STOPPED") == 0)
        {
            callback(PPCIP_EVENT_STOPPED, 0, "");
        }
        else if (strcmp(line, "COVERED") == 0)
        {
            callback(PPCIP_EVENT_COVERED, 0, "");
        }
        else if (strcmp(line, "ENDED") == 0)
        {
            callback(PPCIP_EVENT_ENDED, 0, "");
        }
        else if (strcmp(line, "ZOOMED") == 0)
        {
            callback(PPCIP_EVENT_ZOOMED, 0, "");
        }
        else if (strcmp(line, "DISCONNECTED") == 0)
        {
            break;
        }
    }

    mark_ending(s);
    callback(PPCIP_EVENT_DISCONNECTED, 0, "");
    end_session(s);
    return NULL;
}

/* Hands a room's name to the caller's callback from a thread of the library's own. */
static void *sysname_main(void *arg)
{
    struct sysname_reply *reply = (struct sysname_reply *)arg;
    reply->callback(reply->name, reply->ip);
    free(reply);
    return NULL;
}

static int start_thread(void *(*main)(void *), void *arg)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, main, arg) != 0)
    {
        return -1;
    }
    pthread_detach(thread);
    return 0;
}

/* Sends one request line on the connected session. */
static int send_request(const char *line)
{
    int result = -1;
    pthread_mutex_lock(&g_lock);
    if (g_current != NULL && g_current->connected && !g_current->closing && g_current->sock >= 0)
    {
        result = send_line(g_current->sock, line);
    }
    pthread_mutex_unlock(&g_lock);
    return result;
}

/*
 * Asks the room at ip for its system name. Returns 0 when the room answered with a name, which
 * then goes to callback from the library's own thread; non-zero at once when it does not.
 */
int PPCIPGetSysName(const char *ip, int timeoutMs, PPCIPSysNameCB callback)
{
    if (ip == NULL || callback == NULL || strlen(ip) >= sizeof(((struct sysname_reply *)0)->ip))
    {
        return -1;
    }
    int sock = open_room_socket(ip, timeoutMs, NULL);
    if (sock < 0)
    {
        return -1;
    }

    char buffer[LINE_MAX_LEN];
    size_t buffered = 0;
    char line[LINE_MAX_LEN];
    int answered = send_line(sock, "SYSNAME\n") == 0
        && read_line(sock, buffer, &buffered, line, timeoutMs, NULL) == 0
        && strncmp(line, "SYSNAME\t", 8) == 0;
    close(sock);
    if (!answered)
    {
        return -1;
    }

    struct sysname_reply *reply = calloc(1, sizeof(*reply));
    if (reply == NULL)
    {
        return -1;
    }
    strcpy(reply->ip, ip);
    snprintf(reply->name, sizeof(reply->name), "%s", line + 8);
    reply->callback = callback;
    if (start_thread(sysname_main, reply) != 0)
    {
        free(reply);
        return -1;
    }
    return 0;
}

/*
 * Connects to the room at ip as clientName with password and deviceType. Returns 0 when the
 * attempt started; its outcome and everything after come through callback.
 */
int PPCIPConnect(const char *ip, const char *clientName, const char *password, int deviceType, PPCIPEventCB callback)
{
    if (ip == NULL || callback == NULL || strlen(ip) >= sizeof(((struct session *)0)->ip))
    {
        return -1;
    }

    /* A connection that is ending (disconnect or cancel under way) is let finish first. */
    for (int waited = 0;; waited += 10)
    {
        pthread_mutex_lock(&g_lock);
        int present = g_current != NULL;
        int ending = present && (g_current->cancelled || g_current->closing);
        pthread_mutex_unlock(&g_lock);
        if (!present)
        {
            break;
        }
        if (!ending || waited >= CLOSE_TIMEOUT_MS + ANSWER_TIMEOUT_MS)
        {
            return -1;
        }
        usleep(10 * 1000);
    }

    struct session *s = calloc(1, sizeof(*s));
    if (s == NULL)
    {
        return -1;
    }
    strcpy(s->ip, ip);
    snprintf(s->request, sizeof(s->request), "CONNECT\t%s\t%s\t%d\n",
             clientName == NULL ? "" : clientName, password == NULL ? "" : password, deviceType);
    s->callback = callback;
    s->sock = -1;

    pthread_mutex_lock(&g_lock);
    g_current = s;
    pthread_mutex_unlock(&g_lock);
    if (start_thread(session_main, s) != 0)
    {
        pthread_mutex_lock(&g_lock);
        g_current = NULL;
        pthread_mutex_unlock(&g_lock);
        free(s);
        return -1;
    }
    return 0;
}

/*
 * Leaves the room, or cancels a connect still under way. Returns 0 when there was a connection
 * or attempt; its end comes through the callback.
 */
int PPCIPDisconnect(void)
{
    int result = -1;
    pthread_mutex_lock(&g_lock);
    if (g_current != NULL)
    {
        if (g_current->connected)
        {
            if (!g_current->closing && g_current->sock >= 0)
            {
                send_line(g_current->sock, "DISCONNECT\n");
            }
            g_current->closing = 1;
        }
        else
        {
            g_current->cancelled = 1;
        }
        result = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return result;
}

/* Starts content: contentType 0 a monitor (value its index), 1 an application (its window). */
int PPCIPStartContent(int contentType, int value)
{
    char line[64];
    snprintf(line, sizeof(line), "START\t%d\t%d\n", contentType, value);
    return send_request(line);
}

int PPCIPStopContent(void)
{
    return send_request("STOP\n");
}

/* Sends the zoom region of the shared content. */
int PPCIPZoomRegion(int top, int left, int width, int height)
{
    char line[96];
    snprintf(line, sizeof(line), "ZOOM\t%d\t%d\t%d\t%d\n", top, left, width, height);
    return send_request(line);
}
