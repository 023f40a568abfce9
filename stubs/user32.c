/* Stand-in for the few user32 functions the program calls, for Mono off Windows (mapped by
   App.mono.config's dllmap). Mono has no window manager of Windows: RegisterWindowMessage gives one
   id per name, as user32 does; the menu and window calls have no system menu to change here. */
#include <string.h>
#include <stdlib.h>

static char *names[256];
static int count;

/* Mono marshals the string as UTF-8 (CharSet.Ansi); the auto/Unicode forms take the same path. */
int RegisterWindowMessage(const char *name)
{
    for (int i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0) return 0xC000 + i;
    if (count == 256) return 0;
    names[count] = strdup(name);
    return 0xC000 + count++;
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam) { return 1; }
void *GetSystemMenu(void *hwnd, int revert) { return hwnd; }
int AppendMenu(void *menu, int flags, int id, const void *text) { return 1; }
int InsertMenu(void *menu, int pos, int flags, int id, const void *text) { return 1; }
int ShowWindow(void *hwnd, int cmd) { return 1; }
int SetForegroundWindow(void *hwnd) { return 1; }
