/*
 * Describes a planned disk layout and validates it. Each Partition holds a type, file system,
 * drive letter, size and format options, and its Check applies the rules for one partition.
 * DiskPartitions is the ordered list for one disk. Its Check first applies the rules of the style
 * chosen by IsGpt and then calls each Partition.Check. Each failed rule is logged through
 * LanrizoLogger and makes the result false at the first failure.
 */
using System.Collections.Generic;

namespace CommTools
{
    /// <summary>
    /// One partition request. IsFormat records which constructor built it, and Check's messages
    /// treat Size as megabytes.
    /// </summary>
    public class Partition
    {
        public PartitionType Type { get; set; }
        public FileSystemType FileSystemFormat { get; set; }
        public DriveLetter Letter { get; set; }
        public bool IsFormat = false;
        public uint Size { get; set; }
        public string Label { get; set; }
        public bool IsQuick = true;

        // Constructor for NO format
        public Partition(PartitionType type, uint size, object letter)
        {
            // Without formatting the file system is Unknown, so an ESP built this way fails
            // Check's FAT32 rule. Label stays null and IsQuick keeps its default of true.
            IsFormat = false;
            Type = type;
            Size = size;
            FileSystemFormat = FileSystemType.Unknown;

            // letter may be a DriveLetter or a string. For any other type, including null, Letter
            // keeps the enum's default value.
            if (letter is DriveLetter)
            {
                Letter = (DriveLetter)letter;
            }
            else if (letter is string)
            {
                try
                {
                    DriveLetter result;
                    // Only the first character after trimming is parsed, ignoring case, so " e:\ "
                    // is read as "e". An empty or blank string makes Substring throw, and the
                    // catch below turns that into None.
                    if (System.Enum.TryParse<DriveLetter>(((string)letter).Trim().Substring(0, 1), true, out result))
                    {
                        Letter = result;
                    }
                    else
                    {
                        Letter = DriveLetter.None;

                    }
                }
                catch
                {
                    Letter = DriveLetter.None;
                }
            }
        }

        // Constructor for Format
        public Partition(PartitionType type, uint size, object fileSystemFormat, string label, bool isQuick, object letter)
        {
            // The file system can be given as a FileSystemType or a name. A name that does not
            // parse falls back to NTFS, and a value of any other type leaves FileSystemFormat at
            // the enum's default.
            IsFormat = true;
            Type = type;
            Size = size;
            Label = label;
            IsQuick = isQuick;

            if (fileSystemFormat is FileSystemType)
            {
                FileSystemFormat = (FileSystemType)fileSystemFormat;
            }
            else if (fileSystemFormat is string)
            {
                try
                {
                    FileSystemType result;
                    // The whole trimmed string is matched as a FileSystemType name, ignoring case,
                    // so " fat32 " selects FAT32.
                    if (System.Enum.TryParse<FileSystemType>(((string)fileSystemFormat).Trim(), true, out result))
                    {
                        FileSystemFormat = result;
                    }
                    else
                    {
                        FileSystemFormat = FileSystemType.NTFS;
                    }
                }
                catch
                {
                    FileSystemFormat = FileSystemType.NTFS;
                }
            }
            if (letter is DriveLetter)
            {
                Letter = (DriveLetter)letter;
            }
            else if (letter is string)
            {
                try
                {
                    DriveLetter result;
                    if (System.Enum.TryParse<DriveLetter>(((string)letter).Trim().Substring(0, 1), true, out result))
                    {
                        Letter = result;
                    }
                    else
                    {
                        Letter = DriveLetter.None;
                    }

                }
                catch
                {
                    Letter = DriveLetter.None;
                }
            }
        }

        /// <summary>
        /// Size limits are checked before the type rules; a partition built without formatting
        /// has FileSystemFormat Unknown, so no size limit applies to it.
        /// </summary>
        public bool Check()
        {
            // 檢查 FAT32 size 是否超過規定
            if (FileSystemFormat == FileSystemType.FAT32 && Size > 32 * 1024)
            {
                // The FAT32 limit is 32 * 1024 = 32768, reported as 32GB, so a size of 32768
                // passes and 32769 fails.
                LanrizoLogger.Log(LogLevel.Error, "The partition size of FAT32 can't exceed 32GB. Size = " + Size);
                return false;
            }
            // 檢查 NTFS size 是否超過規定
            if (FileSystemFormat == FileSystemType.NTFS && Size > 2 * 1024 * 1024)
            {
                // The NTFS limit is 2 * 1024 * 1024 = 2097152 in the same unit, reported as 2TB.
                LanrizoLogger.Log(LogLevel.Error, "The partition size of NTFS can't exceed 2TB. Size = " + Size);
                return false;
            }

            // 若是Normal Partition則結束
            if (Type == PartitionType.Normal) return true;
            // 檢查ESP
            else if (Type == PartitionType.ESP)
            {
                // An ESP must be FAT32 whatever its size, so Unknown fails here.
                if (FileSystemFormat != FileSystemType.FAT32)
                {
                    LanrizoLogger.Log(LogLevel.Error, "The FileSystemType of ESP partition must be FAT32.");
                    return false;
                }
                else
                    return true;
            }
            // 檢查MSR
            else if (Type == PartitionType.MSR)
            {
                // A letter string that failed to parse was already set to None, so it passes this
                // rule.
                if (Letter != DriveLetter.None)
                {
                    LanrizoLogger.Log(LogLevel.Error, "The Drive Letter of MSR partition must be None. It can't be assign.");
                    return false;
                }
                else
                    return true;
            }
            else if (Type == PartitionType.Recovery)
                return true;
            else if (Type == PartitionType.iRST)
            {
                if (Letter != DriveLetter.None)
                {
                    LanrizoLogger.Log(LogLevel.Error, "The Drive Letter of iRST partition must be None. It can't be assign.");
                    return false;
                }
                else
                    return true;
            }
            else
            {
                // Any PartitionType not named above is rejected.
                LanrizoLogger.Log(LogLevel.Error, "Is a new partition type?");
                return false;
            }
        }
    }
    /// <summary>
    /// The partitions of one disk in list order. IsGpt set to true selects the GPT rules and false
    /// selects the MBR rules.
    /// </summary>
    public class DiskPartitions : List<Partition>
    {
        public bool IsGpt = false;
        public DiskPartitions(bool isGpt)
        {
            IsGpt = isGpt;
        }

        public bool Check()
        {
            // MBR rules: the summed size must not exceed 2097152, and only Normal, Recovery and
            // iRST are allowed. For example, sizes 1048576, 524288 and 524289 total 2097153 and
            // fail.
            if (IsGpt == false)
            {
                // all partition size must be less than 2TB size.
                uint totalSize = 0;
                foreach (Partition p in this)
                    totalSize += p.Size;
                if (totalSize > (2 * 1024 * 1024))
                {
                    LanrizoLogger.Log(LogLevel.Error, "Size of all partitions must be less than 2TB.");
                    return false;
                }
                // MBR的Partition Type只可以是Normal/Recovery/iRST
                foreach (Partition p in this)
                {
                    if (p.Type != PartitionType.Normal && p.Type != PartitionType.Recovery && p.Type != PartitionType.iRST)
                    {
                        LanrizoLogger.Log(LogLevel.Error, "The MBR disk don't support " + p.Type + ".");
                        return false;
                    }
                }
                // Per-partition checks run only after the disk-wide rules pass, so the logged
                // failure is the first broken rule in this order.
                foreach (Partition p in this)
                {
                    if (p.Check() == false)
                        return false; // 不合格則跳脫
                }
                return true;
            }
            else
            {
                // GPT 的Partition Type只可以是Normal/Recovery/iRST/ESP/MSR
                foreach (Partition p in this)
                {
                    // GPT also allows ESP and MSR and sets no limit on the total size.
                    if (p.Type != PartitionType.Normal && p.Type != PartitionType.Recovery && p.Type != PartitionType.iRST && p.Type != PartitionType.ESP && p.Type != PartitionType.MSR)
                    {
                        LanrizoLogger.Log(LogLevel.Error, "The GPT disk don't support " + p.Type + ".");
                        return false;
                    }
                }

                foreach (Partition p in this)
                {
                    if (p.Check() == false)
                        return false; // 不合格則跳脫
                }
                // An empty list passes under either style because no loop finds anything to
                // reject.
                return true;
            }
        }
    }
}
