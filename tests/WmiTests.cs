/*
 * Feeds DiskInfo, DiskInfoList, PartitionInfo and PartitionInfoList from a text repository that
 * the constructor writes and names in WMI_REPOSITORY. The repository holds three disk drives,
 * three partitions, two logical disks and two links from partitions to logical disks. The tests
 * check that sizes are reported in megabytes, fixed disks are filtered, unreadable disks are
 * logged, and partition and logical-disk data are joined. Dispose also uninitializes the logger,
 * because one test turns it on.
 */
using CommTools;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>DiskInfo and PartitionInfo through the WMI stand-in, with a repository the test writes.</summary>
    public class WmiTests : IDisposable
    {
        /// <summary>
        /// Prefix for the association values, which name each end as a class and key under this
        /// namespace.
        /// </summary>
        const string Host = @"\\PC\root\cimv2:";
        readonly TempDir _dir = new TempDir();

        public WmiTests()
        {
            // Disk 2 has a Size that cannot be parsed, so its read fails partway. Disk 0's first
            // partition is linked to no logical disk. The joins rely on the DeviceID strings
            // matching the Antecedent and Dependent keys exactly.
            string repo = _dir.File("wmi.txt", string.Join("\n",
                @"[root\cimv2:Win32_DiskDrive]", "Index=0", @"DeviceID=\\.\PHYSICALDRIVE0", "Partitions=3", "Size=500107862016", "Signature=",
                "Model=Fast SSD", "Name=\\\\.\\PHYSICALDRIVE0", "Caption=Fast SSD", "MediaType=Fixed hard disk media",
                @"[root\cimv2:Win32_DiskDrive]", "Index=1", @"DeviceID=\\.\PHYSICALDRIVE1", "Partitions=1", "Size=16008609792", "Signature=305419896",
                "Model=USB Stick", "MediaType=Removable Media",
                @"[root\cimv2:Win32_DiskDrive]", "Index=2", @"DeviceID=\\.\PHYSICALDRIVE2", "Partitions=1", "Size=bad", "MediaType=Fixed hard disk media",
                @"[root\cimv2:Win32_DiskPartition]", "DeviceID=Disk #0, Partition #0", "DiskIndex=0", "Index=0", "Size=104857600", "Type=GPT: System", "BootPartition=True", "PrimaryPartition=True",
                @"[root\cimv2:Win32_DiskPartition]", "DeviceID=Disk #0, Partition #2", "DiskIndex=0", "Index=2", "Size=1073741824", "Type=GPT: Basic Data", "BootPartition=False", "PrimaryPartition=True",
                @"[root\cimv2:Win32_DiskPartition]", "DeviceID=Disk #1, Partition #0", "DiskIndex=1", "Index=0", "Size=16006512640", "Type=Installable File System",
                @"[root\cimv2:Win32_LogicalDisk]", "DeviceID=C:", "VolumeName=Windows", "Size=1073741824", "FreeSpace=536870912", "FileSystem=NTFS",
                @"[root\cimv2:Win32_LogicalDisk]", "DeviceID=E:", "VolumeName=STICK", "Size=16006512640", "FreeSpace=1048576", "FileSystem=FAT32",
                @"[root\cimv2:Win32_LogicalDiskToPartition]", $"Antecedent={Host}Win32_DiskPartition.DeviceID=\"Disk #0, Partition #2\"", $"Dependent={Host}Win32_LogicalDisk.DeviceID=\"C:\"",
                @"[root\cimv2:Win32_LogicalDiskToPartition]", $"Antecedent={Host}Win32_DiskPartition.DeviceID=\"Disk #1, Partition #0\"", $"Dependent={Host}Win32_LogicalDisk.DeviceID=\"E:\"",
                ""));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", repo);
        }

        public void Dispose()
        {
            LanrizoLogger.UnInitialize();
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            _dir.Dispose();
        }

        [Fact]
        public void DiskInfoListKeepsFixedDisksOrAll()
        {
            // Only disks 0 and 2 have fixed media. Disk 2 is still listed even though its Size is
            // bad.
            Assert.Equal(new uint[] { 0, 2 }, new DiskInfoList(true).Select(d => d.Index));
            // With false, all three disks are listed, so position 1 is the USB disk.
            DiskInfo usb = new DiskInfoList(false)[1];
            Assert.Equal(1u, usb.Index);
            Assert.Equal(DiskInfo.MediaType.RemovableMedia, usb.Type);
            // Disk 1 has a Signature value and is expected not to be GPT, while disk 0's empty
            // Signature yields GPT.
            Assert.False(usb.IsGpt);
        }

        [Fact]
        public void DiskInfoReadsTheDrive()
        {
            var disk = new DiskInfo(0);
            Assert.Equal(3u, disk.PartitionCount);
            // Size is in megabytes: 500107862016 / 1048576 is 476940 with the remainder dropped.
            Assert.Equal(476940ul, disk.Size);
            Assert.True(disk.IsGpt);
            Assert.Equal(@"\\.\PHYSICALDRIVE0", disk.DeviceID);
            Assert.Equal(@"\\.\PHYSICALDRIVE0", disk.Name);
            Assert.Equal("Fast SSD", disk.Model);
            Assert.Equal("Fast SSD", disk.Caption);
            Assert.Equal(DiskInfo.MediaType.FixedHardDiskMedia, disk.Type);
            // The text shows gigabytes: 476940 / 1024 is 465.76, shown as 465.
            Assert.Equal("0: Fast SSD (465GB)", disk.ToString());
            Assert.Equal("3", disk.GetProperty(DiskInfo.WmiDiskDrive.Partitions));
            // SerialNumber has no line in the repository, so GetProperty returns null rather than
            // an empty string.
            Assert.Null(disk.GetProperty(DiskInfo.WmiDiskDrive.SerialNumber));
        }

        [Fact]
        public void AnUnreadableDiskIsLoggedAndLeftAtDefaults()
        {
            // The logger must be on for the failures below to be written. It is turned off before
            // the file is read, so the file holds both messages.
            LanrizoLogger.Initialize(_dir.File("log/app.log"), LogLevel.Trace);
            var missing = new DiskInfo(7);
            // A disk with no record keeps its defaults, including Index 0, not the 7 that was
            // asked for.
            Assert.Equal(0u, missing.Index);
            Assert.Null(missing.Model);
            var bad = new DiskInfo(2);
            // Index is filled before the bad Size stops the read, so it keeps 2 while Size stays
            // 0.
            Assert.Equal(2u, bad.Index);
            Assert.Equal(0ul, bad.Size);
            LanrizoLogger.UnInitialize();
            string log = File.ReadAllText(Directory.GetFiles(_dir.File("log")).Single());
            Assert.Contains("Index[7] disk can't be read.", log);
            Assert.Contains("Index[2] disk can't be read.", log);
        }

        [Fact]
        public void PartitionInfoListHasThePartitionsBehindLogicalDisks()
        {
            var list = new PartitionInfoList(0);
            // Disk 0 has two partitions, but only #2 is linked to a logical disk, so the list has
            // one entry.
            PartitionInfo c = Assert.Single(list);
            Assert.Equal(2u, c.PartitionIndex);
            // 1073741824 bytes / 1048576 is 1024 megabytes.
            Assert.Equal(1024ul, c.PartitionSize);
            Assert.Equal("GPT: Basic Data", c.PartitionType);
            Assert.Equal("Windows", c.VolumeName);
            Assert.Equal("C:", c.PartitionLetter);
            Assert.Equal("E:", Assert.Single(new PartitionInfoList(1)).PartitionLetter);
            // A disk index with no partitions gives an empty list, not an error.
            Assert.Empty(new PartitionInfoList(5));
        }

        [Fact]
        public void PartitionInfoFillsBothParts()
        {
            // The letter is accepted with or without the colon, and both forms report "C:".
            foreach (string letter in new[] { "C", "C:" })
            {
                var p = new PartitionInfo(0, 2, letter);
                Assert.Equal(0u, p.DiskIndex);
                Assert.Equal(2u, p.PartitionIndex);
                Assert.True(p.PrimaryPartition);
                Assert.False(p.BootPartition);
                Assert.Equal("NTFS", p.FileSystem);
                Assert.Equal(1024ul, p.LogicalPartitionSize);
                // FreeSpace 536870912 / 1048576 gives 512.
                Assert.Equal(512ul, p.PartitionFreeSize);
                Assert.Equal("C:", p.PartitionLetter);
            }
            // Z names no logical disk. The partition fields still fill from the disk-partition
            // record, while the letter and file system stay null.
            var esp = new PartitionInfo(0, 0, "Z");
            Assert.True(esp.BootPartition);
            Assert.Equal("GPT: System", esp.GetProperty(PartitionInfo.WmiDiskPartition.Type));
            Assert.Null(esp.PartitionLetter);
            Assert.Null(esp.GetProperty(PartitionInfo.WmiLogicalDisk.FileSystem));
            Assert.Equal("FAT32", new PartitionInfo(1, 0, "E").GetProperty(PartitionInfo.WmiLogicalDisk.FileSystem));
        }
    }
}
