/*
 * Stand-in for the Win32 calls that put OpenGL into a window: user32's GetDC/ReleaseDC,
 * gdi32's ChoosePixelFormat/SetPixelFormat/SwapBuffers and opengl32's wglCreateContext/
 * wglMakeCurrent/wglDeleteContext, written on Mesa's GLX. It is not the Windows
 * implementation; it does only what colga calls. An HWND is the control's X window (Mono's
 * Control.Handle). A device context is a child X window of it with no background, so Mono's
 * own background fill of the control does not paint over the GL picture; the GL context
 * draws into that child, which wglMakeCurrent sizes to its parent each time.
 */
#include <stdlib.h>
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <GL/glx.h>

/* Windows layout of PIXELFORMATDESCRIPTOR (the fields read here). */
typedef struct {
    uint16_t nSize, nVersion;
    uint32_t dwFlags;
    uint8_t iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits,
        cBlueShift, cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits,
        cAccumBlueBits, cAccumAlphaBits, cDepthBits, cStencilBits, cAuxBuffers, iLayerType,
        bReserved;
    uint32_t dwLayerMask, dwVisibleMask, dwDamageMask;
} PIXELFORMATDESCRIPTOR;

#define PFD_DOUBLEBUFFER 1

typedef struct {
    Window parent;
    Window win;       /* 0 until SetPixelFormat gives the child window its visual */
    Colormap cmap;
    XVisualInfo *vi;
} DC;

static Display *dpy;
static int x_failed;

/* Mono destroys a control's X window (and so the child) before a form's FormClosed; requests
 * on a window that may be gone are made with X errors caught instead of reported. */
static int catch_error(Display *d, XErrorEvent *e)
{
    (void)d;
    (void)e;
    x_failed = 1;
    return 0;
}

static XErrorHandler catch_begin(void)
{
    XSync(dpy, False);
    x_failed = 0;
    return XSetErrorHandler(catch_error);
}

static int catch_end(XErrorHandler old)
{
    XSync(dpy, False);
    XSetErrorHandler(old);
    return x_failed;
}

void *GetDC(void *hwnd)
{
    DC *dc;
    if (dpy == NULL && (dpy = XOpenDisplay(NULL)) == NULL)
        return NULL;
    dc = calloc(1, sizeof(DC));
    dc->parent = (Window)(uintptr_t)hwnd;
    return dc;
}

int ReleaseDC(void *hwnd, DC *dc)
{
    if (dc == NULL)
        return 0;
    if (dc->win != 0) {
        XErrorHandler old = catch_begin();
        XDestroyWindow(dpy, dc->win);
        catch_end(old);
    }
    if (dc->cmap != 0)
        XFreeColormap(dpy, dc->cmap);
    if (dc->vi != NULL)
        XFree(dc->vi);
    free(dc);
    XFlush(dpy);
    return 1;
}

/* The pixel format number is the X visual id of the closest GLX visual. */
int ChoosePixelFormat(DC *dc, const PIXELFORMATDESCRIPTOR *pfd)
{
    int attr[16], n = 0, id;
    XVisualInfo *vi;
    if (dc == NULL || pfd == NULL)
        return 0;
    attr[n++] = GLX_RGBA;
    if (pfd->dwFlags & PFD_DOUBLEBUFFER)
        attr[n++] = GLX_DOUBLEBUFFER;
    attr[n++] = GLX_RED_SIZE;   attr[n++] = pfd->cColorBits >= 24 ? 8 : 1;
    attr[n++] = GLX_GREEN_SIZE; attr[n++] = pfd->cColorBits >= 24 ? 8 : 1;
    attr[n++] = GLX_BLUE_SIZE;  attr[n++] = pfd->cColorBits >= 24 ? 8 : 1;
    attr[n++] = GLX_DEPTH_SIZE; attr[n++] = pfd->cDepthBits;
    attr[n] = None;
    vi = glXChooseVisual(dpy, DefaultScreen(dpy), attr);
    if (vi == NULL)
        return 0;
    id = (int)vi->visualid;
    XFree(vi);
    return id;
}

/* Creates the child window with the chosen visual, over the whole parent. */
int SetPixelFormat(DC *dc, int format, const PIXELFORMATDESCRIPTOR *pfd)
{
    XVisualInfo tmpl;
    XSetWindowAttributes swa;
    XWindowAttributes pa;
    int n;
    if (dc == NULL || dc->win != 0)
        return 0;
    tmpl.visualid = (VisualID)format;
    dc->vi = XGetVisualInfo(dpy, VisualIDMask, &tmpl, &n);
    if (dc->vi == NULL || !XGetWindowAttributes(dpy, dc->parent, &pa))
        return 0;
    swa.background_pixmap = None;
    swa.border_pixel = 0;
    swa.event_mask = 0;
    /* Nothing repaints the child on Expose: the server keeps what it covers. */
    swa.backing_store = WhenMapped;
    swa.colormap = dc->cmap = XCreateColormap(dpy, dc->parent, dc->vi->visual, AllocNone);
    dc->win = XCreateWindow(dpy, dc->parent, 0, 0, pa.width > 0 ? pa.width : 1,
        pa.height > 0 ? pa.height : 1, 0, dc->vi->depth, InputOutput, dc->vi->visual,
        CWBackPixmap | CWBorderPixel | CWColormap | CWEventMask | CWBackingStore, &swa);
    XMapWindow(dpy, dc->win);
    XSync(dpy, False);
    return 1;
}

int SwapBuffers(DC *dc)
{
    if (dc == NULL || dc->win == 0)
        return 0;
    glXSwapBuffers(dpy, dc->win);
    return 1;
}

void *wglCreateContext(DC *dc)
{
    if (dc == NULL || dc->vi == NULL)
        return NULL;
    return glXCreateContext(dpy, dc->vi, NULL, True);
}

/* Sizes the child to its parent, then binds; on failure no context stays current. */
int wglMakeCurrent(DC *dc, GLXContext rc)
{
    XWindowAttributes pa;
    XErrorHandler old;
    if (dpy == NULL)
        return 0;
    if (dc == NULL || rc == NULL)
        return glXMakeCurrent(dpy, None, NULL);
    if (dc->win != 0) {
        old = catch_begin();
        if (XGetWindowAttributes(dpy, dc->parent, &pa))
            XResizeWindow(dpy, dc->win, pa.width > 0 ? pa.width : 1, pa.height > 0 ? pa.height : 1);
        if (!catch_end(old))
            return glXMakeCurrent(dpy, dc->win, rc);
        dc->win = 0; /* the control's window is gone, and the child with it */
    }
    glXMakeCurrent(dpy, None, NULL);
    return 0;
}

int wglDeleteContext(GLXContext rc)
{
    if (dpy == NULL || rc == NULL)
        return 0;
    if (glXGetCurrentContext() == rc)
        glXMakeCurrent(dpy, None, NULL);
    glXDestroyContext(dpy, rc);
    return 1;
}
