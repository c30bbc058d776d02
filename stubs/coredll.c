/* Stand-in for coredll.dll, the Windows CE system library (device OS, not on this machine).
   Built by stubs/build.sh as stubs/bin/libcoredll.so; Mono finds it for [DllImport("coredll.dll")]
   through LD_LIBRARY_PATH=stubs/bin. Holds the calls the project makes (SetSystemPowerState,
   AddFontResource, RemoveFontResource): each appends one line to the file named by COREDLL_LOG
   (default /tmp/coredll.log) and reports success; nothing is reset and no font is loaded. */
#include <stdio.h>
#include <stdlib.h>

static void record(const char *call, const char *text, int a, int b)
{
    const char *path = getenv("COREDLL_LOG");
    FILE *f = fopen(path && *path ? path : "/tmp/coredll.log", "a");
    if (f == NULL)
        return;
    fprintf(f, "%s %s %d %d\n", call, text ? text : "(null)", a, b);
    fclose(f);
}

/* Returns ERROR_SUCCESS. */
int SetSystemPowerState(const char *state, int flags, int options)
{
    record("SetSystemPowerState", state, flags, options);
    return 0;
}

/* Returns the number of fonts added. */
int AddFontResource(const char *file)
{
    record("AddFontResource", file, 0, 0);
    return 1;
}

/* Returns non-zero (TRUE) on success. */
int RemoveFontResource(const char *file)
{
    record("RemoveFontResource", file, 0, 0);
    return 1;
}
