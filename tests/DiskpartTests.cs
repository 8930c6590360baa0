/*
 * Runs DiskpartScript, the CommUtils disk helpers, IniTextReplacer templates and DiskIni against a
 * tab-separated layout file, whose path is taken from the DISKPART_LAYOUT environment variable.
 * Each test then reads that file back to see what the commands changed. Before every test the
 * constructor writes two disks: disk 0 is GPT with ESP, MSR and basic-data partitions, and disk 1
 * is MBR with two type 07 partitions. Dispose clears the variable and removes the folder.
 */
using CommTools;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Runs the diskpart stand-in against a layout file of its own.</summary>
    public class DiskpartTests : IDisposable
    {
        /// <summary>
        /// GPT partition type GUIDs for the EFI system, Microsoft reserved and basic data
        /// partitions, the same ids the layout rows carry.
        /// </summary>
        const string Esp = "c12a7328-f81f-11d2-ba4b-00a0c93ec93b", Msr = "e3c9e316-0b5c-4db8-817d-f92df00215ae", Basic = "ebd0a0a2-b9e5-4433-87c0-68b6b72699c7";
        readonly TempDir _dir = new TempDir();
        readonly string _layout;

        public DiskpartTests()
        {
            // Disk rows hold index, style and size. Part rows hold disk, number, type, size,
            // letter, label and file system, with "-" for none. Rows written by a run gain
            // attributes, a hidden flag and an active flag, as the later asserts show.
            _layout = _dir.File("layout.txt", string.Join("\n",
                "disk\t0\tgpt\t102400",
                "disk\t1\tmbr\t51200",
                $"part\t0\t1\t{Esp}\t100\t-\tSYSTEM\tFAT32",
                $"part\t0\t2\t{Msr}\t16\t-\t-\t-",
                $"part\t0\t3\t{Basic}\t60000\tC\tWindows\tNTFS",
                "part\t1\t1\t07\t500\t-\tBoot\tNTFS",
                "part\t1\t2\t07\t20000\tE\tData\tNTFS", ""));
            Environment.SetEnvironmentVariable("DISKPART_LAYOUT", _layout);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DISKPART_LAYOUT", null);
            _dir.Dispose();
        }

        /// <summary>
        /// Rows of one disk in file order; the tab after the disk number keeps disk 1 from also
        /// matching disk 10.
        /// </summary>
        string[] Partitions(int disk) => File.ReadAllLines(_layout).Where(l => l.StartsWith("part\t" + disk + "\t")).ToArray();

        [Fact]
        public void ScriptWithEveryCommandKindRuns()
        {
            var script = new DiskpartScript();
            script.Rem("rebuild disk 1");
            script.SelectDisk(1);
            script.ListDisk();
            script.Clean();
            script.ConvertGpt();
            script.CreatePartition(PartitionType.ESP, 100);
            script.Format(FileSystemType.FAT32, "SYSTEM", true);
            script.AssignLetter(DriveLetter.S);
            script.CreatePartition(PartitionType.MSR, 16);
            script.CreatePartition(PartitionType.Recovery, 500);
            script.Format(FileSystemType.NTFS, "", true);
            script.SetId("de94bba4-06d1-4d40-a16a-bfd50179d6ac");
            script.GptAttributes("0x8000000000000001");
            script.AttributesVolumeSetHidden(true);
            // Size 0 takes the rest of the disk. The expected 50583 is 51200 minus 100, 16 and
            // 500, less one more megabyte, just as CleanAndFormat leaves 51199 of 51200.
            script.CreatePartition(PartitionType.Normal, 0);
            script.Format(FileSystemType.NTFS, "Data", false);
            script.AssignLetter(DriveLetter.Auto);
            script.AssignLetter('R');
            // RemoveAll drops the letters assigned so far, so only T, assigned after it, remains
            // in the last row.
            script.RemoveAll();
            script.AssignLetter(DriveLetter.T);
            script.ListPartition();
            script.DetailDisk();
            script.SelectPartition(2);
            script.DetailPartition();
            // Partition 2 is the MSR, so its row goes, while partitions 1, 3 and 4 keep their
            // numbers.
            script.DeletePartition(true, false);
            script.SelectVolume("T");
            script.DetailVolume();
            script.AttributesVolumeSetHidden(false);
            script.ListVolume();
            script.SelectVolume(0);
            script.DeleteVolume(false, false);
            script.SelectDisk(0);
            script.SelectPartition("3");
            script.DeleteDisk(false, true);
            script.Exit();
            string name = "pa" + Guid.NewGuid().ToString("N");
            // A fresh name per run; with true, Run must leave no name_* script file behind in the
            // temp folder.
            Assert.True(script.Run(name, true));
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), name + "_*"));

            Assert.Equal(new[] {
                "part\t1\t1\tc12a7328-f81f-11d2-ba4b-00a0c93ec93b\t100\tS\tSYSTEM\tFAT32\t0x0000000000000000\t0\t0",
                "part\t1\t3\tde94bba4-06d1-4d40-a16a-bfd50179d6ac\t500\t-\t-\tNTFS\t0x8000000000000001\t1\t0",
                "part\t1\t4\tebd0a0a2-b9e5-4433-87c0-68b6b72699c7\t50583\tT\tData\tNTFS\t0x0000000000000000\t0\t0" }, Partitions(1));
            // Disk 0 ends with no partition rows after the deletions run with it selected.
            Assert.Empty(Partitions(0));
        }

        [Fact]
        public void AFailingScriptIsReportedAndItsFileCanBeKept()
        {
            var script = new DiskpartScript();
            script.SelectDisk(1);
            script.SelectPartition(9);
            string name = "pa" + Guid.NewGuid().ToString("N");
            // Selecting an absent partition fails the run. With false the script file stays in the
            // temp folder, written in "select disk=1" form, and the test deletes it itself.
            Assert.False(script.Run(name, false));
            string kept = Assert.Single(Directory.GetFiles(Path.GetTempPath(), name + "_*"));
            Assert.Equal(new[] { "select disk=1", "select partition=9" }, File.ReadAllLines(kept));
            File.Delete(kept);
        }

        [Fact]
        public void CleanAndFormatLeavesOneFormattedPartition()
        {
            // With true the single partition gets the GPT basic-data type; the one-argument call
            // gives the MBR type 07, although disk 0 was GPT. Disk 7 does not exist, so that call
            // returns false.
            Assert.True(CommUtils.CleanAndFormat(1, "ntfs", true));
            Assert.Equal(new[] { $"part\t1\t1\t{Basic}\t51199\t-\t-\tNTFS\t0x0000000000000000\t0\t0" }, Partitions(1));
            Assert.True(CommUtils.CleanAndFormat(0));
            Assert.Equal("part\t0\t1\t07\t102399\t-\t-\tNTFS", string.Join("\t", Partitions(0).Single().Split('\t').Take(8)));
            Assert.False(CommUtils.CleanAndFormat(7));
        }

        [Fact]
        public void SetMbrActivePartitionMarksOnlyThatPartition()
        {
            // Partition 2 of disk 1 becomes active (field 10 set to 1) and partition 1 is cleared
            // to 0. A missing disk throws a plain Exception, while partition numbers 0 and 129
            // throw ArgumentException.
            CommUtils.SetMbrActivePartition(2, 1);
            Assert.Equal(new[] { "0", "1" }, Partitions(1).Select(l => l.Split('\t')[10]));
            Assert.Throws<Exception>(() => CommUtils.SetMbrActivePartition(3, 0));
            Assert.Throws<ArgumentException>(() => CommUtils.SetMbrActivePartition(0));
            Assert.Throws<ArgumentException>(() => CommUtils.SetMbrActivePartition(129));
        }

        /// <summary>
        /// Names under [Variable] are filled in order from the values passed, replacing %Name% in
        /// the [Script] lines.
        /// </summary>
        const string Template = "[Variable]\nDisk=\nSize=\n[Script]\n1=select disk %Disk%\n2=create partition primary size=%Size%\n3=format fs=ntfs label=\"New\" quick\n";

        [Fact]
        public void TemplateScriptRunsAndIsRemoved()
        {
            string template = _dir.File("new.ini", Template);
            // Disk 1 and Size 1000 fill the template, and 0 means success. With an empty keep path
            // the generated template.txt is deleted; the new partition is number 3 on disk 1,
            // labelled New.
            Assert.Equal(0, IniTextReplacer.RunDiskpart(template, new object[] { 1, 1000 }, "", true));
            Assert.False(File.Exists(template + ".txt"));
            Assert.StartsWith("part\t1\t3\t07\t1000\t-\tNew\tNTFS", Partitions(1).Last());

            string kept = _dir.File("kept.txt");
            // Disk 9 does not exist, so the run returns nonzero and the script stays at the given
            // keep path.
            Assert.NotEqual(0, IniTextReplacer.RunDiskpart(template, new object[] { 9, 1000 }, kept, true));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void TemplateRefusesAWrongNumberOfValues()
        {
            string template = _dir.File("new.ini", Template);
            string before = File.ReadAllText(_layout);
            // One value for two variables returns -1 before anything runs. Even a leftover
            // template.txt is not executed, which the unchanged layout proves.
            Assert.Equal(-1, IniTextReplacer.RunDiskpart(template, new object[] { 1 }));
            File.WriteAllText(template + ".txt", "select disk 1\nclean\n");   // an earlier run's script
            Assert.Equal(-1, IniTextReplacer.RunDiskpart(template, new object[] { 1 }));
            Assert.Equal(before, File.ReadAllText(_layout));
        }

        [Fact]
        public void LogicalPartitionsAreMadeInTheExtendedOneAndRead()
        {
            var script = new DiskpartScript();
            script.SelectDisk(1);
            // The extended partition takes the rest of disk 1, and the two logical ones are made
            // inside it. DiskIni then lists it as type 0F at number 3, with the logical partitions
            // numbered 4 and 5.
            script.CreatePartition(true, false, 0);
            script.CreatePartition(false, true, 500);
            script.Format(FileSystemType.NTFS, "Logs", true);
            script.CreatePartition(false, true, 0);
            Assert.True(script.Run("pa" + Guid.NewGuid().ToString("N"), true));

            // Reads 5 partitions of disk 1; the true flag is needed to read this MBR disk, since
            // with false it yields an empty list.
            var mbr = new DiskIni(1, 5, true);
            Assert.Equal(new[] { "07", "07", "0F", "07", "07" }, mbr.PartitionList.Select(p => p.Guid));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, mbr.PartitionList.Select(p => p.PartitionIndex));
        }

        [Fact]
        public void DiskIniReadsGptAndMbrDisksAndSavedTables()
        {
            var gpt = new DiskIni(0);
            // The "-" fields of the layout come back as empty label and file-system strings.
            Assert.Equal(new[] { "1", "2", "3" }, gpt.PartitionList.Select(p => p.PartitionIndex.ToString()));
            Assert.Equal(new[] { Esp, Msr, Basic }, gpt.PartitionList.Select(p => p.Guid));
            Assert.Equal(new[] { "SYSTEM", "", "Windows" }, gpt.PartitionList.Select(p => p.Label));
            Assert.Equal(new[] { "FAT32", "", "NTFS" }, gpt.PartitionList.Select(p => p.FileSystem));
            Assert.All(gpt.PartitionList, p => Assert.Equal(0, p.DiskIndex));

            var mbr = new DiskIni(1, 2, true);
            Assert.Equal(new[] { "07", "07" }, mbr.PartitionList.Select(p => p.Guid));
            Assert.Equal(new[] { 1, 2 }, mbr.PartitionList.Select(p => p.PartitionIndex));
            Assert.Empty(new DiskIni(1, 2, false).PartitionList);

            string saved = _dir.File("disk0.ini");
            // A table saved and reloaded compares equal. Equals looks at partition fields such as
            // Label and is false against another disk or null.
            Assert.True(gpt.WriteToFile(saved));
            var read = new DiskIni(saved);
            Assert.True(read.Equals(gpt));
            read.PartitionList[2].Label = "Other";
            Assert.False(read.Equals(gpt));
            Assert.False(gpt.Equals(mbr));
            Assert.False(gpt.Equals(null));
        }
    }
}
