/* Stand-in for kernel32.dll's GetDiskFreeSpaceEx (RoomInfo): the space of the file system that
 * holds the folder, read with statvfs. A Windows path's backslashes are read as slashes. */
#include <string.h>
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *dir, unsigned long long *freeToCaller, unsigned long long *total,
                       unsigned long long *totalFree)
{
    char path[4096];
    struct statvfs st;
    strncpy(path, dir ? dir : ".", sizeof path - 1);
    path[sizeof path - 1] = 0;
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (statvfs(path, &st) != 0)
        return 0;
    if (freeToCaller) *freeToCaller = (unsigned long long)st.f_bavail * st.f_frsize;
    if (total) *total = (unsigned long long)st.f_blocks * st.f_frsize;
    if (totalFree) *totalFree = (unsigned long long)st.f_bfree * st.f_frsize;
    return 1;
}
