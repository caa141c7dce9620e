/*
 * Stand-in for MeetingLogo.dll, the resource library that carries the meeting window's logo icon.
 * The module handle is this library's own base address (what a Windows module handle is), and
 * the icon ID is the resource ID of the logo in it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>

#define IDI_MEETING_LOGO 101

void *GetLogoModuleHandle(void)
{
    Dl_info info;
    if (dladdr((void *)GetLogoModuleHandle, &info) == 0)
        return 0;
    return info.dli_fbase;
}

uint32_t GetLogoIconID(void)
{
    return IDI_MEETING_LOGO;
}
