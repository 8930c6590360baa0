/*
 * Builds an IniTable that holds one section per disk partition: the partition number is the
 * section name, and Label, DiskIndex, PartitionIndex, FileSystem and Guid are its keys. Two
 * constructors fill the table by writing a command script, running Diskpart on it through
 * GetDiskpartOutput and parsing the text it prints. The third constructor reloads a table saved
 * earlier with WriteToFile. A Partition keeps no values of its own and reads and writes its
 * owner's section, so PartitionList and the table stay in step, and Equals compares two tables
 * partition by partition.
 */
using System;
using System.Collections.Generic;

namespace CommTools
{
    public class DiskIni : IniTable, IEquatable<DiskIni>
    {
        /// <summary>
        /// Each entry is a view onto a section of this table, not a copy of its values.
        /// </summary>
        public List<Partition> PartitionList = new List<Partition>();
        /// <summary>
        /// Set only by the disk-query constructors; the file constructor leaves it at 0.
        /// </summary>
        public int DiskIndex;

        /// <summary>
        /// Wraps one section of the owning DiskIni; every property reads or writes one key of that
        /// section as text.
        /// </summary>
        public class Partition
        {
            internal string SectionName = string.Empty;
            private DiskIni DiskCaseIni;

            public string Label
            {
                get { return DiskCaseIni[SectionName]["Label"]; }
                set { DiskCaseIni[SectionName]["Label"] = value; }
            }

            public int DiskIndex
            {
                get
                {
                    // A value that int.Parse rejects, such as an empty one, reads as 0 instead of
                    // throwing.
                    try
                    {
                        return int.Parse(DiskCaseIni[SectionName]["DiskIndex"]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                set { DiskCaseIni[SectionName]["DiskIndex"] = value.ToString(); }
            }
            public int PartitionIndex
            {
                get
                {
                    try
                    {
                        return int.Parse(DiskCaseIni[SectionName]["PartitionIndex"]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                set { DiskCaseIni[SectionName]["PartitionIndex"] = value.ToString(); }
            }

            public string FileSystem
            {
                get { return DiskCaseIni[SectionName]["FileSystem"]; }
                set { DiskCaseIni[SectionName]["FileSystem"] = value; }
            }

            public string Guid
            {
                get { return DiskCaseIni[SectionName]["Guid"]; }
                set { DiskCaseIni[SectionName]["Guid"] = value; }
            }

            public Partition(DiskIni diskCaseIni, string sectionName)
            {
                DiskCaseIni = diskCaseIni;
                SectionName = sectionName;
            }
        }

        /// <summary>
        /// Probes partitions 1 to 10 of the disk in a single Diskpart run and adds a Partition for
        /// each GUID line found in the output.
        /// </summary>
        public DiskIni(int diskIndex)
        {
            DiskIndex = diskIndex;

            var script = new List<string>();
            script.Add("select disk="+diskIndex);

            for (int i = 1; i <= 10; i++)
            {
                script.Add("select partition="+i);
                script.Add("detail partition");
            }

            var res = GetDiskpartOutput(script);
            for(int i = 0; i < res.Count; i++)
            {
                // A line counts only if splitting on ':' and '-' gives six pieces, the last five
                // shaped 8-4-4-4-12 characters; e.g. "Name : 11111111-2222-3333-4444-555555555555"
                // gives one name piece and five groups.
                string[] splits = res[i].Split(':', '-');
                if (splits.Length != 6)
                {
                    continue;
                }
                
                string partition = string.Empty;
                string label = string.Empty;
                string fileSystem = string.Empty;
                string guid = string.Empty;

                // Pieces are trimmed so the spaces around ':' do not count toward the group
                // lengths checked next.
                for (int j = 0; j < splits.Length; j++)
                {
                    splits[j] = splits[j].Trim();
                }

                if (splits[1].Length == 8 && splits[2].Length == 4 && splits[3].Length == 4 && splits[4].Length == 4 && splits[5].Length == 12)
                {
                    // The groups are rejoined with '-', so Guid holds only the GUID text after the
                    // colon.
                    guid = splits[1] + "-" + splits[2] + "-" + splits[3] + "-" + splits[4] + "-" + splits[5];
                    // The partition number is the last word of the line before the GUID, e.g. 10
                    // from "Partition 10".
                    partition = res[i - 1].Substring(res[i - 1].LastIndexOf(' ') + 1);

                    // The line eight below the GUID line is used only if it is 79 characters long
                    // and starts with '*'. The label comes from columns 19 to 30 and the file
                    // system from columns 32 to 36, both trimmed; otherwise both stay empty.
                    if (i + 8 < res.Count && res[i + 8].Length == 79 && res[i + 8][0] == '*')
                    {
                        label = res[i + 8].Substring(19, 12).Trim();
                        fileSystem = res[i + 8].Substring(32, 5).Trim();
                    }

                    // The initializer's setters write each value into the section named by the
                    // partition number; Convert.ToInt32 throws if that word is not a number.
                    PartitionList.Add(new Partition(this, partition)
                    {
                        DiskIndex = diskIndex,
                        PartitionIndex = Convert.ToInt32(partition), Label = label,
                        FileSystem = fileSystem, Guid = guid
                    });
                }
            }
        }

        /// <summary>
        /// Queries partitions 1 to partitionCount only when byMBRDisk is true; otherwise the object
        /// stays empty with DiskIndex 0.
        /// </summary>
        public DiskIni(int diskIndex, int partitionCount, bool byMBRDisk)
        {
            if(!byMBRDisk)
            {
                return;
            }

            DiskIndex = diskIndex;

            var script = new List<string>();
            script.Add("select disk=" + diskIndex);

            for (int i = 1; i <= partitionCount; i++)
            {
                script.Add("select partition=" + i);
                script.Add("detail partition");
            }

            var res = GetDiskpartOutput(script);

            // index counts the 'name : value' lines of the current partition. The first such
            // line's value is kept as Guid, and the fourth closes the partition.
            int index = 0;
            var partitionIndex = 1;
            var guid = string.Empty;

            // Output lines before index 5 are skipped. Partitions are numbered 1, 2, 3 in the
            // order their groups appear, not read from the output, and Label and FileSystem are
            // never set.
            for(int i = 5; i < res.Count; i++)
            {
                // Only lines with exactly one ':' count. E.g. lines "A : x", "B : y", "C : z", "D
                // : w" give partition 1 with Guid x.
                string[] splits = res[i].Split(':');
                if(splits.Length != 2)
                {
                    continue;
                }

                index++;
                splits[1] = splits[1].Trim();

                if(index == 1)
                {
                    guid = splits[1];
                }

                if(index == 4)
                {
                    PartitionList.Add(new Partition(this, partitionIndex.ToString())
                    {
                        DiskIndex = diskIndex,
                        PartitionIndex = partitionIndex,
                        Guid = guid
                    });

                    index = 0;
                    partitionIndex++;
                }
            }
        }

        /// <summary>
        /// Each valid section of the file becomes a Partition whose values are read from it; the
        /// result of ReadFromFile is not checked.
        /// </summary>
        public DiskIni(string filePath)
        {
            ReadFromFile(filePath);
            foreach (string strSection in Sections)
            {
                PartitionList.Add(new Partition(this, strSection));
            }
        }

        /// <summary>
        /// Sorts both lists in place by section name before pairing them, so calling Equals
        /// reorders both PartitionLists. string.Compare puts "10" before "2". DiskIndex is not
        /// compared.
        /// </summary>
        public bool Equals(DiskIni other)
        {
            if (other == null)
                return false;

            if (PartitionList.Count != other.PartitionList.Count)
                return false;

            PartitionList.Sort(
                (x, y) => { return string.Compare(x.SectionName, y.SectionName); });
            other.PartitionList.Sort(
                (x, y) => { return string.Compare(x.SectionName, y.SectionName); });

            for (int i = 0; i < PartitionList.Count; i++)
            {
                if (PartitionList[i].SectionName != other.PartitionList[i].SectionName)
                    return false;

                if (PartitionList[i].PartitionIndex != other.PartitionList[i].PartitionIndex)
                    return false;

                if (PartitionList[i].Label != other.PartitionList[i].Label)
                    return false;

                if (PartitionList[i].FileSystem != other.PartitionList[i].FileSystem)
                    return false;

                if (PartitionList[i].Guid != other.PartitionList[i].Guid)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the commands to a temp script, runs the utility on it and returns its standard
        /// output lines; a start failure returns just the exception message. The temp file is
        /// deleted afterwards.
        /// </summary>
        public static List<string> GetDiskpartOutput(List<string> script)
        {
            List<string> output = new List<string>();

            // GetTempFileName creates the empty file that the writer then fills with one command
            // per line.
            var scriptPath = System.IO.Path.GetTempFileName();

            using(var writer = new System.IO.StreamWriter(scriptPath))
            {
                foreach (string s in script)
                {
                    writer.WriteLine(s);
                }
            }

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "Diskpart";
            // The path is quoted so a folder name with spaces stays one argument.
            p.StartInfo.Arguments = " /s \"" + System.IO.Path.GetFullPath(scriptPath) + "\"";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;

            try
            {
                p.Start();

                var outputLine = string.Empty;
                while ((outputLine = p.StandardOutput.ReadLine()) != null)
                {
                    output.Add(outputLine);
                }
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                output.Add(ex.Message);
            }
            finally
            {
                p.Dispose();
                // Runs after both success and a start failure, so the script file is removed
                // either way.
                System.IO.File.Delete(scriptPath);
            }
            return output;
        }
    }
}
