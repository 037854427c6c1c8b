/*
 * Stand-in for the Windows API (user32.dll and gdi32.dll) that src/Obritor/Win32.cs imports.
 * It is not the Windows API: it exports the four calls the program makes, with the values a
 * Mono desktop gives, so the configurator runs off Windows. App.config maps both DLL names here.
 */
#include <stdint.h>

#define SM_CXVSCROLL 2
#define LOGPIXELSY 90

/* Width of the vertical scroll bar that Mono's Windows Forms draws; other metrics are unknown. */
int GetSystemMetrics(int nIndex)
{
    return nIndex == SM_CXVSCROLL ? 16 : 0;
}

/* A non-null handle for the screen; GetDeviceCaps accepts any handle. */
intptr_t GetDC(intptr_t hWnd)
{
    (void)hWnd;
    return 1;
}

/* Mono lays forms out at 96 dots per inch. */
int GetDeviceCaps(intptr_t hdc, int nIndex)
{
    (void)hdc;
    return nIndex == LOGPIXELSY ? 96 : 0;
}

/* Mono's X11 windows take no Windows messages: toolbar sizing, combo box state and terminal
 * scrolling all answer 0, "nothing done" or "not dropped down". */
int SendMessage(intptr_t hWnd, unsigned int msg, int wParam, int lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
