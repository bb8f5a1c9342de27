/*
 * Stand-in for Windows' shell32.dll, built as libshell32.so: only ShellExecute, which Coral imports
 * (DllImport "shell32.dll", ANSI strings) to open web links in the default browser. Nothing is
 * opened here: it prints what it was asked to open and answers as the real call does on success
 * (a value above 32).
 */
#include <stdio.h>
#include <stdint.h>

intptr_t ShellExecute(void *hwnd, const char *lpOperation, const char *lpFile, const char *lpParameters,
                      const char *lpDirectory, int nShowCmd)
{
    printf("ShellExecute: %s \"%s\"\n", lpOperation ? lpOperation : "open", lpFile ? lpFile : "");
    fflush(stdout);
    return lpFile && *lpFile ? 42 : 2; /* 2: ERROR_FILE_NOT_FOUND */
}
