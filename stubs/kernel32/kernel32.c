/* Stand-in for the one Windows call that src/VelraNex/UtilDrive.cs imports from kernel32.dll,
   answered from statvfs. Built on Linux as a shared object named kernel32.dll:
   gcc -shared -fPIC -o kernel32.dll kernel32.c */
#include <sys/statvfs.h>

int GetDiskFreeSpaceEx(const char *directory, unsigned long long *available,
                       unsigned long long *total, unsigned long long *totalFree)
{
    struct statvfs fs;

    if (statvfs(directory, &fs) != 0)
        return 0;

    *available = (unsigned long long)fs.f_bavail * fs.f_frsize;
    *total = (unsigned long long)fs.f_blocks * fs.f_frsize;
    *totalFree = (unsigned long long)fs.f_bfree * fs.f_frsize;
    return 1;
}
