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
    char *line = strdup(lpCommandLine ? lpCommandLine : "");
    char *argv[strlen(line) / 2 + 3];
    int argc = 0;
    pid_t pid;

    argv[argc++] = (char *)lpApplicationName;
    for (char *arg = strtok(line, " "); arg; arg = strtok(NULL, " "))
        argv[argc++] = arg;
    argv[argc] = NULL;

    int started = posix_spawn(&pid, lpApplicationName, NULL, NULL, argv, environ) == 0;
    if (started)
        lpProcessInformation->dwProcessId = pid;
    free(line);
    return started;
}
