/*
 * Checks SHA.GetSHA and UtilDrive.getDiskFreeSpace against values recomputed with .NET APIs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace VelraNex.Tests
{
    public class NativeTests
    {
        /// <summary>
        /// Rebuilds the expected token as lowercase hex SHA-256 of the machine name, the guid and
        /// the minute of the hour. "%m" is the lone custom minute specifier, giving 0 to 59 without
        /// padding.
        /// </summary>
        static string Expected(string guid, DateTime time)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + guid + time.ToString("%m")));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        [Fact]
        public void GetShaHashesMachineNameGuidAndMinute()
        {
            string guid = Guid.NewGuid().ToString().Replace("-", "");
            DateTime before = DateTime.Now;
            string token = SHA.GetSHA(guid);
            DateTime after = DateTime.Now;

            // Either timestamp is accepted because the minute can change between the two clock
            // reads.
            Assert.Contains(token, new[] { Expected(guid, before), Expected(guid, after) });
        }

        [Fact]
        public void DiskFreeSpaceIsAvailableMiB()
        {
            string folder = Path.GetTempPath();
            // Integer division truncates the byte count to whole MiB.
            long expected = new DriveInfo(folder).AvailableFreeSpace / 1024 / 1024;

            long free = new UtilDrive().getDiskFreeSpace(folder);

            // The 64 MiB margin covers free space changing between the two reads.
            Assert.InRange(free, expected - 64, expected + 64);
        }
    }
}
