/*
 * Checks the partition-layout rules in CommTools. Each test builds a DiskPartitions list from
 * Partition values and asserts which GPT and MBR layouts Check accepts or rejects. Other tests
 * cover how Partition parses letter and file-system text, and that ProcessFileEventArgs.SkipFile
 * clears one byte of unmanaged memory. Sizes are in megabytes as the asserts use them: 2 * 1024 *
 * 1024 marks 2 TB and 32 * 1024 marks 32 GB.
 */
using CommTools;
using System;
using System.Runtime.InteropServices;
using Microsoft.WimgApi;
using Xunit;

namespace Tests
{
    public class DiskRulesTests
    {
        /// <summary>
        /// Builds a partition with label "L" and the boolean set to true, which the rule tests
        /// treat as formatted. A null letter falls back to DriveLetter.None, and the letter may be
        /// given as a DriveLetter or as text such as "C:".
        /// </summary>
        static Partition Formatted(PartitionType type, uint size, string fs, object letter = null) => new Partition(type, size, fs, "L", true, letter ?? DriveLetter.None);

        static DiskPartitions Disk(bool gpt, params Partition[] parts)
        {
            var disk = new DiskPartitions(gpt);
            disk.AddRange(parts);
            return disk;
        }

        [Fact]
        public void AValidGptLayoutPasses()
        {
            Assert.True(Disk(true,
                Formatted(PartitionType.ESP, 100, "fat32"),
                new Partition(PartitionType.MSR, 16, DriveLetter.None),
                Formatted(PartitionType.Normal, 100000, "NTFS", "C:"),
                Formatted(PartitionType.Recovery, 500, "ntfs")).Check());
        }

        [Fact]
        public void EachRuleIsEnforced()
        {
            Assert.False(Disk(false, Formatted(PartitionType.ESP, 100, "FAT32")).Check());               // MBR has no ESP
            Assert.False(Disk(false, new Partition(PartitionType.MSR, 16, "")).Check());                  // nor MSR
            // Each partition is within the NTFS limit on its own; only their sum, 2 * 1024 * 1024
            // + 1, passes 2 TB, so this failure comes from the MBR total.
            Assert.False(Disk(false, Formatted(PartitionType.Normal, 2 * 1024 * 1024, "NTFS"),
                                     Formatted(PartitionType.Normal, 1, "NTFS")).Check());                  // over 2 TB in all
            Assert.True(Disk(true, Formatted(PartitionType.Normal, 2 * 1024 * 1024, "NTFS"),
                                   Formatted(PartitionType.Normal, 1, "NTFS")).Check());                    // GPT has no total limit
            Assert.False(Disk(true, Formatted(PartitionType.ESP, 100, "NTFS")).Check());                  // ESP must be FAT32
            Assert.False(Disk(true, new Partition(PartitionType.MSR, 16, "E:")).Check());                 // MSR takes no letter
            Assert.False(Disk(true, Formatted(PartitionType.iRST, 16, "NTFS", DriveLetter.F)).Check());   // nor does iRST
            Assert.False(Disk(true, Formatted(PartitionType.Normal, 32 * 1024 + 1, "FAT32")).Check());    // FAT32 up to 32 GB
            // The three-argument constructor reads its string as a letter, so "D" is a drive
            // letter here and neither partition is formatted; the 40 * 1024 recovery size is then
            // not held to any file-system cap.
            Assert.True(Disk(false, new Partition(PartitionType.Normal, 100000, "D"),
                                    new Partition(PartitionType.Recovery, 40 * 1024, "")).Check());         // unformatted: no file system limit
            // One megabyte past 2 * 1024 * 1024 fails even on GPT, so this bound is per NTFS
            // partition, not the disk total.
            Assert.False(Disk(true, Formatted(PartitionType.Normal, 2 * 1024 * 1024 + 1, "NTFS")).Check()); // NTFS up to 2 TB
        }

        [Fact]
        public void LettersAndFileSystemsAreParsedFromText()
        {
            Assert.Equal(DriveLetter.D, new Partition(PartitionType.Normal, 1, " d: ").Letter);
            Assert.Equal(DriveLetter.None, new Partition(PartitionType.Normal, 1, "").Letter);
            Assert.Equal(DriveLetter.None, new Partition(PartitionType.Normal, 1, "?").Letter);
            // An unrecognised name such as exfat maps to NTFS, and the match ignores case and
            // surrounding spaces.
            Assert.Equal(FileSystemType.NTFS, Formatted(PartitionType.Normal, 1, "exfat").FileSystemFormat);
            Assert.Equal(FileSystemType.FAT32, Formatted(PartitionType.Normal, 1, " Fat32 ").FileSystemFormat);
        }

        [Fact]
        public void SkipFileWritesAZeroByte()
        {
            IntPtr flag = Marshal.AllocHGlobal(2);
            try
            {
                // Both bytes start at 1; afterwards the first is 0 and the second unchanged, so
                // SkipFile writes exactly one byte at the pointer and clears FilePath.
                Marshal.WriteInt16(flag, 0x0101);
                var args = new ProcessFileEventArgs(null, flag);
                args.SkipFile();
                Assert.Equal(0, Marshal.ReadByte(flag));
                Assert.Equal(1, Marshal.ReadByte(flag, 1));
                Assert.Equal("", args.FilePath);
            }
            finally { Marshal.FreeHGlobal(flag); }
        }
    }
}
