/*
 * Tests CheckWMI's MAX and COUNT rules against a file-based WMI host. The host holds disks C: and
 * D: of DriveType 3, with FreeSpace 1000 and 3000, and E: of DriveType 5. It also tests how an
 * unknown host and an unknown class fail.
 */
using System;
using Xunit;

namespace PingMonitor.Tests
{
    public class WMITests
    {
        static CheckWMI NewCheck(WMIType type, string wql, string host = "server1")
        {
            Helpers.WmiHost("[{\"DeviceID\":\"C:\",\"DriveType\":3,\"FreeSpace\":1000},{\"DeviceID\":\"D:\",\"DriveType\":3,\"FreeSpace\":3000},{\"DeviceID\":\"E:\",\"DriveType\":5,\"FreeSpace\":9000}]");
            return new CheckWMI() { Name = "wmi", Host = host, Wql = wql, Type = type, Property = "FreeSpace" };
        }

        [Fact]
        public void MaxPassesAtThresholdAndFailsAbove()
        {
            // The WHERE clause keeps C: and D:, so the maximum FreeSpace is 3000.
            CheckWMI c = NewCheck(WMIType.MAX, "SELECT FreeSpace FROM Win32_LogicalDisk WHERE DriveType = 3");
            c.Threshold = 3000;
            c.CheckNow();
            Assert.Equal("maximum value 3000", c.LastMessage);

            // 2999 is one below the maximum of 3000, so the check fails with the exceeded message.
            c.Threshold = 2999;
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.Equal("maximum value exceeded 3000 > 2999", c.LastMessage);
        }

        [Fact]
        public void CountPassesOnlyOnTheExpectedCount()
        {
            // Only E: has a DriveType other than 3. Its match against lowercase 'e:' shows that
            // DeviceID is compared without case, giving a count of 1.
            CheckWMI c = NewCheck(WMIType.COUNT, "SELECT * FROM Win32_LogicalDisk WHERE DriveType <> 3 AND DeviceID = 'e:'");
            c.Count = 1;
            c.CheckNow();

            c.Count = 2;
            Assert.Throws<NoLogException>(() => c.CheckNow());
            Assert.Equal("Invalid count : 1 instead of 2", c.LastMessage);
        }

        [Fact]
        public void UnreachableHostAndUnknownClassFail()
        {
            CheckWMI c = NewCheck(WMIType.COUNT, "SELECT * FROM Win32_LogicalDisk", "nohost");
            // A host missing from the WMI root fails with COMException rather than a check
            // failure.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => c.CheckNow());

            c = NewCheck(WMIType.COUNT, "SELECT * FROM Win32_Nothing");
            Assert.Equal("Invalid class", Assert.Throws<System.Management.ManagementException>(() => c.CheckNow()).Message);
        }
    }
}
