/*
 * Stand-in for the Windows window manager, which does not exist under Mono on Linux: the two
 * functions Obvobex calls, DwmSetWindowAttribute (dwmapi.dll) and SendMessage (user32.dll).
 * Neither has anything to do here, so both answer 0 (success for the first, "handled" for the
 * second). The build compiles this file into libdwmapi.so and libuser32.so beside the program,
 * where Mono finds them for "dwmapi.dll" and "user32.dll".
 */
#include <stdint.h>

int DwmSetWindowAttribute(void *window, int attribute, const void *value, int size)
{
    return 0;
}

intptr_t SendMessage(void *window, int message, intptr_t wparam, intptr_t lparam)
{
    return 0;
}
