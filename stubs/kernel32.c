/* Stand-in for the Windows kernel32 CreateProcess that src/Launcher.cs calls. */
#include <spawn.h>
#include <stdlib.h>
#include <string.h>

extern char **environ;

typedef struct
{
    void *hProcess;
    void *hThread;
    unsigned dwProcessId;
    unsigned dwThreadId;
} PROCESS_INFORMATION;

int CreateProcess(const char *lpApplicationName, const char *lpCommandLine,
    void *lpProcessAttributes, void *lpThreadAttributes, int bInheritHandles,
    unsigned dwCreationFlags, void *lpEnvironment, const char *lpCurrentDirectory,
    void *lpStartupInfo, PROCESS_INFORMATION *lpProcessInformation)
{
    char *line = strdup(lpCommandLine ? lpCommandLine : lpApplicationName);
    char *argv[strlen(line) / 2 + 2];
    int argc = 0;
    pid_t pid;

    /* The whole command line, program name first, as the child parses it on Windows. */
    for (char *p = line; *p;)
    {
        char *arg = p, *out = p;
        int quoted = 0;
        for (; *p && (quoted || *p != ' '); p++)
            if (*p == '"')
                quoted = !quoted;
            else
                *out++ = *p;
        if (*p)
            p++;
        *out = 0;
        if (out > arg)
            argv[argc++] = arg;
    }
    argv[argc] = NULL;

    int started = posix_spawn(&pid, lpApplicationName, NULL, NULL, argv, environ) == 0;
    if (started)
        lpProcessInformation->dwProcessId = pid;
    free(line);
    return started;
}
