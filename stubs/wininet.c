/*
 * Stand-in for the one function of Windows' wininet.dll that InternetCheck imports.
 * The machine counts as connected when a network interface other than loopback is up.
 */
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int lpdwFlags, int dwReserved)
{
    struct ifaddrs *list, *item;
    int connected = 0;
    (void)lpdwFlags; (void)dwReserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (item = list; item; item = item->ifa_next)
        if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    return connected;
}
