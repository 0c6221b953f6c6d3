/* Stand-in for Windows' user32.dll, over Xlib, with only the functions that src/Win32.cs reaches.
   The X display's top-level windows (the root's children) are the windows, and a handle is the X
   window id. A viewable window counts as visible and bordered, and its name is its text. Where X
   has no such window, each function answers as Windows does for a window that refuses.
   Built as libuser32.so, and as libUser32.so for the import spelled "User32.dll". */
#include <X11/Xlib.h>
#include <string.h>

#define GWL_STYLE (-16)
#define WS_VISIBLE 0x10000000u
#define WS_BORDER 0x00800000u

typedef struct { int left, top, right, bottom; } RECT;
typedef int (*WNDENUMPROC)(Window hwnd, int lParam);

static Display *dpy;
static int failed;
static int (*previous)(Display *, XErrorEvent *);

static int on_error(Display *d, XErrorEvent *e) { failed = 1; return 0; }

/* X errors of these calls are caught only while they run, and the program's own handler put back. */
static Display *begin(void)
{
    if (!dpy)
        dpy = XOpenDisplay(NULL);
    failed = 0;
    previous = XSetErrorHandler(on_error);
    return dpy;
}

static int end(void)
{
    XSync(dpy, False);
    XSetErrorHandler(previous);
    return !failed;
}

int EnumWindows(WNDENUMPROC callback, int lParam)
{
    Window root, parent, *children = NULL;
    unsigned int n = 0, i;
    if (!begin())
        return 0;
    XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &children, &n);
    end();
    for (i = 0; i < n && callback(children[i], lParam); i++)
        ;
    if (children)
        XFree(children);
    return 1;
}

unsigned int GetWindowLongA(Window hwnd, int index)
{
    XWindowAttributes a;
    int ok;
    if (!begin())
        return 0;
    ok = XGetWindowAttributes(dpy, hwnd, &a);
    ok = end() && ok;
    return index == GWL_STYLE && ok && a.map_state == IsViewable ? WS_VISIBLE | WS_BORDER : 0;
}

int GetWindowText(Window hwnd, char *text, int max)
{
    char *name = NULL;
    if (max <= 0 || !begin())
        return 0;
    text[0] = 0;
    if (XFetchName(dpy, hwnd, &name) && name) {
        strncpy(text, name, max - 1);
        text[max - 1] = 0;
        XFree(name);
    }
    end();
    return (int)strlen(text);
}

int GetWindowRect(Window hwnd, RECT *rect)
{
    XWindowAttributes a;
    Window child;
    int x = 0, y = 0, ok;
    if (!begin())
        return 0;
    ok = XGetWindowAttributes(dpy, hwnd, &a)
        && XTranslateCoordinates(dpy, hwnd, DefaultRootWindow(dpy), 0, 0, &x, &y, &child);
    if (!end() || !ok)
        return 0;
    /* A Windows window rectangle takes in the border; X counts it outside the window's size. */
    rect->left = x - a.border_width;
    rect->top = y - a.border_width;
    rect->right = x + a.width + a.border_width;
    rect->bottom = y + a.height + a.border_width;
    return 1;
}

int MoveWindow(Window hwnd, int x, int y, int cx, int cy, int repaint)
{
    XWindowAttributes a;
    int ok;
    if (!begin())
        return 0;
    ok = XGetWindowAttributes(dpy, hwnd, &a);
    if (ok) {
        cx -= 2 * a.border_width;
        cy -= 2 * a.border_width;
        XMoveResizeWindow(dpy, hwnd, x, y, cx > 0 ? cx : 1, cy > 0 ? cy : 1);
    }
    return end() && ok;
}

int ShowWindow(Window hwnd, int cmd)
{
    int visible = GetWindowLongA(hwnd, GWL_STYLE) != 0;
    if (!begin())
        return 0;
    XMapRaised(dpy, hwnd);
    end();
    return visible;
}
