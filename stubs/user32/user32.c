/* Stand-in for Windows' user32.dll (Mono has none): only the three calls Simple.Forms makes,
 * MessageBeep (MsgBox) and GetCapture / ReleaseCapture (Drawing/PaintHelper). Not the product's code.
 * Built with gcc into libuser32.so by Simple.Forms/Simple.Forms.csproj; Simple.Forms.dll.config
 * maps "user32.dll" and "User32" to it. */
#include <dlfcn.h>
#include <stddef.h>

/* The few Xlib calls used, taken from libX11.so.6 at run time so no X headers are needed to build. */
typedef void *(*XOpenDisplayFn)(const char *);
typedef int (*XBellFn)(void *, int);
typedef int (*XDisplayFn)(void *);

/* MessageBeep(uType): rings the X display's bell, louder for the graver sounds
 * (MB_ICONHAND 0x10 full volume, MB_ICONEXCLAMATION 0x30 half above the base, others the base volume).
 * Returns 0 when there is no X display to ring, as Windows does when it cannot play the sound. */
int MessageBeep(unsigned int uType)
{
    void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
    if (x11 == NULL)
        return 0;
    XOpenDisplayFn openDisplay = (XOpenDisplayFn)dlsym(x11, "XOpenDisplay");
    XBellFn bell = (XBellFn)dlsym(x11, "XBell");
    XDisplayFn flush = (XDisplayFn)dlsym(x11, "XFlush");
    XDisplayFn closeDisplay = (XDisplayFn)dlsym(x11, "XCloseDisplay");
    void *display = openDisplay ? openDisplay(NULL) : NULL;
    if (display == NULL || bell == NULL)
    {
        dlclose(x11);
        return 0;
    }
    int percent = 0;
    switch (uType & 0xF0)
    {
    case 0x10: percent = 100; break;
    case 0x30: percent = 50; break;
    }
    bell(display, percent);
    flush(display);
    closeDisplay(display);
    dlclose(x11);
    return 1;
}

/* The window that holds the mouse capture as far as this library knows. Mono's WinForms keeps its
 * own capture (Control.Capture); nothing here sets one, so it is only ever cleared. */
static void *s_capture = NULL;

/* GetCapture: returns the window holding the capture, or 0 for none. */
void *GetCapture(void)
{
    return s_capture;
}

/* ReleaseCapture: drops the capture recorded above. */
int ReleaseCapture(void)
{
    s_capture = NULL;
    return 1;
}
