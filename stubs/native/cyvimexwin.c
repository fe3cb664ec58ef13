/*
 * Stand-in for the Windows calls RadioRecorder.exe makes through DllImport (Kernel32:
 * SetConsoleCtrlHandler, GetConsoleWindow, SetDllDirectory; user32: ShowWindow), mapped for Mono
 * in RadioRecorder.exe.config. SetConsoleCtrlHandler turns the signals that end a console program
 * here (SIGINT, SIGTERM, SIGHUP) into the console control events Windows sends (Ctrl+C, shutdown,
 * close) and calls the registered handler with them on a thread of its own, as Windows does.
 */
#include <pthread.h>
#include <signal.h>
#include <string.h>
#include <unistd.h>

#define CTRL_C_EVENT 0
#define CTRL_CLOSE_EVENT 2
#define CTRL_SHUTDOWN_EVENT 6

typedef int (*ctrl_handler)(int sig);

static ctrl_handler handler;
static int pipe_fds[2] = { -1, -1 };

static void on_signal(int signo)
{
    char event = signo == SIGINT ? CTRL_C_EVENT : signo == SIGTERM ? CTRL_SHUTDOWN_EVENT : CTRL_CLOSE_EVENT;
    /* only async-signal-safe work here: hand the event to the dispatch thread */
    if (write(pipe_fds[1], &event, 1) < 0) {
        _exit(1);
    }
}

static void *dispatch(void *arg)
{
    char event;
    (void)arg;
    while (read(pipe_fds[0], &event, 1) == 1) {
        ctrl_handler h = handler;
        if (h == NULL || !h(event)) {
            /* no handler, or the handler did not handle it: end the process as Windows does */
            _exit(0xC000013A);
        }
    }
    return NULL;
}

int SetConsoleCtrlHandler(ctrl_handler h, int add)
{
    static int started;
    if (!add) {
        if (handler == h) handler = NULL;
        return 1;
    }
    handler = h;
    if (!started) {
        pthread_t thread;
        struct sigaction sa;
        if (pipe(pipe_fds) != 0) return 0;
        if (pthread_create(&thread, NULL, dispatch, NULL) != 0) return 0;
        pthread_detach(thread);
        memset(&sa, 0, sizeof sa);
        sa.sa_handler = on_signal;
        sigemptyset(&sa.sa_mask);
        sa.sa_flags = SA_RESTART;
        sigaction(SIGINT, &sa, NULL);
        sigaction(SIGTERM, &sa, NULL);
        sigaction(SIGHUP, &sa, NULL);
        started = 1;
    }
    return 1;
}

/* no console window exists here */
void *GetConsoleWindow(void)
{
    return NULL;
}

int ShowWindow(void *hwnd, int cmd)
{
    (void)hwnd;
    (void)cmd;
    return 0;
}

/* libraries are found beside the program by the dllmap, so the search path needs no change */
int SetDllDirectory(const char *path)
{
    (void)path;
    return 1;
}

int SetDllDirectoryW(const void *path)
{
    (void)path;
    return 1;
}
