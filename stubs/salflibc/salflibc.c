/*
 * Stand-in for SALFLIBC.dll, the maker's native Windows C runtime, which cannot be had here.
 * It exports only the entry points that ftn95lib calls (RTLibrary, ColourConsole, FTN95.Clib) and
 * does their work on a terminal: console output to stdout, colours and cursor through ANSI escape
 * sequences, error reports to stderr. There is no ClearWin window here. Built with gcc as
 * libSALFLIBC.so next to ftn95lib.dll (build/salflibc.targets).
 */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>
#include <sys/ioctl.h>

typedef void (*error_handler)(int, char *);
typedef void (*open_to_window_handler)(short *, int *);
typedef int (*clearwin_callback_handler)(int);

static void *hinstance;
static error_handler the_error_handler;
static open_to_window_handler the_open_to_window_handler;
static clearwin_callback_handler the_clearwin_callback_handler;
static int foreground = 7, background = 0; /* TextColour: LtGrey on Black */
static int cursor_x, cursor_y, pause_mode, buffer_mode;

void __com_plus_initialise(void *h) { hinstance = h; }
void __FTN95INIT2_(void) { foreground = 7; background = 0; }
void __setup_error_handler(error_handler h) { the_error_handler = h; }
void __setup_open_to_window_handler(open_to_window_handler h) { the_open_to_window_handler = h; }
void __setup_clearwin_callback_handler(clearwin_callback_handler h) { the_clearwin_callback_handler = h; }
void __dotnetexit(void) { fflush(stdout); fflush(stderr); }
void __display_personal_banner(void) { }

void quabeto_error_report(char *type, char *message, char *stacktrace)
{
    fflush(stdout);
    fprintf(stderr, "%s: %s\n%s\n", type ? type : "", message ? message : "", stacktrace ? stacktrace : "");
    fflush(stderr);
}

/* TextColour numbers the colours in Windows console order (bit 0 blue, 1 green, 2 red, 3 bright);
   ANSI numbers them bit 0 red, 1 green, 2 blue. */
static int ansi_colour(int c)
{
    static const int ansi[8] = { 0, 4, 2, 6, 1, 5, 3, 7 };
    return ansi[c & 7] + ((c & 8) ? 60 : 0);
}

int SetConsoleColour(int c)
{
    int previous = foreground;
    foreground = c & 15;
    printf("\033[%dm", 30 + ansi_colour(foreground));
    fflush(stdout);
    return previous;
}

int SetConsoleBackground(int c)
{
    int previous = background;
    background = c & 15;
    printf("\033[%dm", 40 + ansi_colour(background));
    fflush(stdout);
    return previous;
}

void SetConsoleCursorPos(int x, int y)
{
    cursor_x = x; cursor_y = y;
    printf("\033[%d;%dH", y + 1, x + 1);
    fflush(stdout);
}

void GetConsoleCursorPos(int *x, int *y) { *x = cursor_x; *y = cursor_y; }
int ConsoleRedirected(void) { return !isatty(STDOUT_FILENO); }

int ScreenWidth(void)
{
    struct winsize w;
    if (ioctl(STDOUT_FILENO, TIOCGWINSZ, &w) == 0 && w.ws_col > 0)
        return w.ws_col;
    return 80;
}

void ConsolePauseMode(int mode) { pause_mode = mode; }
int ConsoleBufferMode(int mode) { int previous = buffer_mode; buffer_mode = mode; return previous; }

void ConsoleWrite(char *s) { if (s) fputs(s, stdout); fflush(stdout); }
void ConsoleWriteChar(char c) { putchar(c); fflush(stdout); }

int GetNtWindowsMode(void) { return 0; }
void c_coua_at(char *text, int length) { fwrite(text, 1, length, stdout); fflush(stdout); }
