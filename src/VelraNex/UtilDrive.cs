/*
 * Reports how much free disk space is available to the caller for a given directory, in megabytes,
 * by calling the Win32 GetDiskFreeSpaceEx function.
 */
using Sentry;
using Sentry.Protocol;
using System;
using System.Runtime.InteropServices;

namespace VelraNex
{
    class UtilDrive
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpaceEx(string directory, out ulong availableFreeByteCount,
            out ulong totalByteCount, out ulong totalFreeByteCount);

        public long getDiskFreeSpace(string directory)
        {
            ulong nSpace, totalBytes, totalFreeBytes;

            GetDiskFreeSpaceEx(directory, out nSpace, out totalBytes, out totalFreeBytes);

            // Integer division by 1024 twice truncates to whole megabytes; for example,
            // 5,500,000,000 bytes gives 5245.
            return Convert.ToInt64(nSpace / 1024 / 1024);
        }
    }
}
