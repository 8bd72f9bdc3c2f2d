/* Stand-in for Windows' user32.dll over X11, for Mono on Linux, where a
   window handle is its X window id. It holds only the functions that
   IEHwd and the AxWebBrowser stand-in call, under their EntryPoint names. */
#include <stdio.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef int (*WNDPROC)(void *hwnd, int msg, int wParam, int lParam);
typedef int (*ENUMPROC)(void *hwnd, void *lParam);
typedef struct { int x; int y; } POINT;

// The window procedure set for each window
struct WindowProc
{
    Window window;
    WNDPROC proc;
    struct WindowProc *next;
};

static struct WindowProc *procs;
static Display *display;

static Display *Connection(void)
{
    if (display == NULL)
    {
        display = XOpenDisplay(NULL);
    }
    return display;
}

static struct WindowProc *FindProc(Window window)
{
    struct WindowProc *p;
    for (p = procs; p != NULL; p = p->next)
    {
        if (p->window == window)
        {
            return p;
        }
    }
    return NULL;
}

// The window's WM_CLASS res_class
int GetClassName(int hwnd, char *lpClassName, int nMaxCount)
{
    XClassHint hint;
    int length = 0;
    lpClassName[0] = 0;
    if (XGetClassHint(Connection(), (Window)hwnd, &hint))
    {
        length = snprintf(lpClassName, nMaxCount, "%s", hint.res_class);
        XFree(hint.res_name);
        XFree(hint.res_class);
    }
    return length < nMaxCount ? length : nMaxCount - 1;
}

// Every descendant, depth first, until lpEnumFunc returns 0
static int EnumDescendants(Window parent, ENUMPROC lpEnumFunc, int lParam)
{
    Window root, up, *children;
    unsigned int count, i;
    int more = 1;
    if (!XQueryTree(Connection(), parent, &root, &up, &children, &count))
    {
        return 1;
    }
    for (i = 0; i < count && more; i++)
    {
        more = lpEnumFunc((void *)children[i], (void *)(long)lParam)
            && EnumDescendants(children[i], lpEnumFunc, lParam);
    }
    if (children != NULL)
    {
        XFree(children);
    }
    return more;
}

int EnumChildWindows(int hwndParent, ENUMPROC lpEnumFunc, int lParam)
{
    EnumDescendants((Window)hwndParent, lpEnumFunc, lParam);
    return 1;
}

// Sets the window's procedure (the only index that is passed, GWL_WNDPROC) and returns the one it replaces
void *SetWindowLong(void *hWnd, int nIndex, void *newProc)
{
    struct WindowProc *p = FindProc((Window)hWnd);
    WNDPROC old;
    if (p == NULL)
    {
        p = calloc(1, sizeof(struct WindowProc));
        p->window = (Window)hWnd;
        p->next = procs;
        procs = p;
    }
    old = p->proc;
    p->proc = (WNDPROC)newProc;
    return (void *)old;
}

int CallWindowProc(void *lpPrevWndFunc, void *hWnd, int Msg, int wParam, int lParam)
{
    return ((WNDPROC)lpPrevWndFunc)(hWnd, Msg, wParam, lParam);
}

// Calls the window's procedure; 0 where it has none
int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    struct WindowProc *p = FindProc((Window)hWnd);
    if (p == NULL)
    {
        return 0;
    }
    return p->proc(hWnd, Msg, wParam, lParam);
}

int GetCursorPos(POINT *lpPoint)
{
    Window root, child;
    int x, y;
    unsigned int mask;
    return XQueryPointer(Connection(), DefaultRootWindow(Connection()), &root, &child,
        &lpPoint->x, &lpPoint->y, &x, &y, &mask);
}

// Root-window coordinates into the window's own
int ScreenToClient(int hwnd, POINT *lpPoint)
{
    Window child;
    return XTranslateCoordinates(Connection(), DefaultRootWindow(Connection()), (Window)hwnd,
        lpPoint->x, lpPoint->y, &lpPoint->x, &lpPoint->y, &child);
}
