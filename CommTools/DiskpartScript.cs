/*
 * Builds a diskpart script as an ordered list of command strings. Each public method appends one
 * line, or none, to _scriptList. Run writes those lines to a temporary file, passes that file to
 * diskpart with /s and reduces the outcome to a bool. Commands that act on a disk, partition or
 * volume need a matching select command earlier in the list, because the lines are written exactly
 * as collected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CommTools
{
    /// <summary>
    /// Collects diskpart commands in order and writes them to a script for "diskpart /s". Nothing
    /// is validated; the order of calls is the order of execution.
    /// </summary>
    public class DiskpartScript
    {
        /// <summary>
        /// Only appended to, never cleared, so each Run writes every command added since
        /// construction, and a second Run repeats the earlier ones.
        /// </summary>
        private List<string> _scriptList = new List<string>();
        public DiskpartScript()
        {
            _scriptList = new List<string>();
        }

        public void Rem(string comment)
        {
            _scriptList.Add("rem " + comment);
        }

        public void AssignLetter(DriveLetter letter)
        {
            // None adds no command; Auto uses diskpart's own letter choice.
            if (letter != DriveLetter.None)
            {
                // Other values are written by enum name, so DriveLetter.D gives "assign letter=D".
                if (letter == DriveLetter.Auto)
                    _scriptList.Add("assign");
                else
                    _scriptList.Add("assign letter=" + letter);
            }
        }
        /// <summary>
        /// Writes the character as given, with no check and no None or Auto handling.
        /// </summary>
        public void AssignLetter(Char letter)
        {
            _scriptList.Add("assign letter=" + letter);
        }

        public void Clean()
        {
            _scriptList.Add("clean");
        }

        public void ConvertGpt()
        {
            _scriptList.Add("convert gpt");
        }

        public void ConvertMbr()
        {
            _scriptList.Add("convert mbr");
        }

        public void AttributesVolumeSetHidden(bool hidden)
        {
            if (hidden)
                _scriptList.Add("attributes volume set hidden");
            else
                _scriptList.Add("attributes volume clear hidden");
        }

        /// <summary>
        /// Recovery and iRST are created as plain primary partitions, so marking them specially is
        /// left to later SetId or GptAttributes calls. A size of 0 omits size=, so the partition
        /// takes the remaining space.
        /// </summary>
        public void CreatePartition(PartitionType type, UInt32 size)
        {
            string buffer = "create partition";
            // A type with no case reaches default and yields a bare "create partition"; for
            // example ESP with size 100 gives "create partition efi size=100".
            switch (type)
            {
                case PartitionType.Normal:
                    buffer += " primary";
                    break;
                case PartitionType.ESP:
                    buffer += " efi";
                    break;
                case PartitionType.MSR:
                    buffer += " msr";
                    break;
                case PartitionType.Recovery:
                    buffer += " primary";
                    break;
                case PartitionType.iRST:
                    buffer += " primary";
                    break;
                default:
                    break;
            }
            if (size != 0)
            {
                buffer = buffer + " size=" + size;
            }
            _scriptList.Add(buffer);
        }

        /// <summary>
        /// Extended wins when both flags are true; both false gives "create partition" with no
        /// kind, plus size= if size is nonzero.
        /// </summary>
        public void CreatePartition(Boolean isExtended, Boolean isLogical, UInt32 size)
        {
            string buffer = "create partition";
            if (isExtended)
                buffer += " extended";
            else if (isLogical)
                buffer += " logical";

            if (size != 0)
                buffer = buffer + " size=" + size;

            _scriptList.Add(buffer);
        }

        public void Format(FileSystemType fs, string label, Boolean quick)
        {
            // The file system is written by enum name; for example FAT32, label "EFI" and quick
            // give: format fs=FAT32 label="EFI" quick.
            string buffer = "format fs=" + fs;
            // A null label is not equal to string.Empty and produces label="".
            if (label != string.Empty)
                buffer = buffer + " label=\"" + label + "\"";
            if (quick == true)
                buffer = buffer + " quick";

            _scriptList.Add(buffer);
        }

        /// <summary>
        /// The id text is written verbatim, so the caller must supply it in the exact form diskpart
        /// expects.
        /// </summary>
        public void SetId(string id)
        {
            _scriptList.Add("set id=" + id);
        }

        /// <summary>
        /// Like SetId, the attribute value is passed through unchanged.
        /// </summary>
        public void GptAttributes(string attributes)
        {
            _scriptList.Add("gpt attributes=" + attributes);
        }

        public void RemoveAll()
        {
            _scriptList.Add("remove all");
        }

        #region 列出
        public void ListDisk()
        {
            _scriptList.Add("list disk");
        }
        public void ListPartition()
        {
            _scriptList.Add("list partition");
        }
        public void ListVolume()
        {
            _scriptList.Add("list volume");
        }
        #endregion

        #region 挑選
        public void SelectDisk(UInt32 disk)
        {
            _scriptList.Add("select disk=" + disk);
        }
        public void SelectPartition(UInt32 partition)
        {
            _scriptList.Add("select partition=" + partition);
        }
        /// <summary>
        /// The string overloads write their argument unchanged, so any text after "=" reaches
        /// diskpart without a numeric check.
        /// </summary>
        public void SelectPartition(string partition)
        {
            _scriptList.Add("select partition=" + partition);
        }
        public void SelectVolume(UInt32 vol)
        {
            _scriptList.Add("select volume=" + vol);
        }
        public void SelectVolume(string vol)
        {
            _scriptList.Add("select volume=" + vol);
        }
        #endregion

        #region 刪除
        /// <summary>
        /// The override and noerr options are appended in a fixed order; both false gives the plain
        /// delete command.
        /// </summary>
        public void DeleteDisk(Boolean overriding, Boolean noerr)
        {
            string buffer = "delete disk";
            if (overriding)
                buffer += " override";
            if (noerr)
                buffer += " noerr";

            _scriptList.Add(buffer);
        }
        public void DeletePartition(Boolean overriding, Boolean noerr)
        {
            string buffer = "delete partition";
            if (overriding)
                buffer += " override";
            if (noerr)
                buffer += " noerr";

            _scriptList.Add(buffer);
        }
        public void DeleteVolume(Boolean overriding, Boolean noerr)
        {
            string buffer = "delete volume";
            if (overriding)
                buffer += " override";
            if (noerr)
                buffer += " noerr";

            _scriptList.Add(buffer);
        }
        #endregion

        #region 觀看
        public void DetailDisk()
        {
            _scriptList.Add("detail  disk");
        }
        public void DetailPartition()
        {
            _scriptList.Add("detail  partition");
        }
        public void DetailVolume()
        {
            _scriptList.Add("detail  volume");
        }
        #endregion

        public void Exit()
        {
            _scriptList.Add("exit");
        }

        #region "執行"
        /// <summary>
        /// The script goes to a temp file with a random suffix so concurrent runs do not collide.
        /// Returns true only if diskpart exits with 0.
        /// </summary>
        public Boolean Run(string fileName, Boolean deleteAfterRun)
        {
            LanrizoLogger.Log(LogLevel.Trace, "Run DiskPart (fileName=" + fileName + ")");

            //嘗試做成隨機檔名
            string filePath;
            try
            {
                // The temp name is fileName, an underscore, a random name from GetRandomFileName
                // and ".log"; for example "part" gives something like part_abcd1234.xyz.log in the
                // temp folder. If building it throws, the bare fileName is used, resolved against
                // the current directory.
                filePath = Path.Combine(Path.GetTempPath(), fileName + "_" + Path.GetFileName(Path.GetRandomFileName()) + ".log");
                LanrizoLogger.Log(LogLevel.Info, "FilePath=" + filePath);
            }
            catch
            {
                // 若名稱組合失敗則抓原始名稱
                filePath = fileName;
            }

            try
            {
                // 產生DiskPart Script檔
                using (var writer = new StreamWriter(filePath))
                {
                    // Lines are written in list order, one command per line, so the script runs
                    // commands in the order the methods were called.
                    foreach (var cmd in _scriptList)
                        writer.WriteLine(cmd);
                    // The writer is closed before diskpart starts so the whole script is on disk
                    // when diskpart reads it.
                    writer.Close();
                }

                // Run DiskPart
                int ret = CommUtils.RunProcess("Diskpart", "/s \"" + filePath + "\"");
                // Only a return value of 0 counts as success; the value is logged either way.
                LanrizoLogger.Log(LogLevel.Info, "Diskpart RetCode=" + ret);

                // Deletion runs only after diskpart has returned; a failed delete is swallowed and
                // does not change the result.
                if (deleteAfterRun)
                {
                    try
                    {
                        File.Delete(filePath); // 移除script檔
                    }
                    catch { }
                }
                // When a write or launch throws, the script file is left in place even if
                // deleteAfterRun is set.
                return ret == 0;
            }
            catch
            {
                LanrizoLogger.Log(LogLevel.Error, "Failed to run dism with script '" + filePath + "'.");
                // Any exception while writing the script or starting diskpart also yields false,
                // so a caller sees the same result as for a nonzero exit code.
                return false;
            }
        }
        #endregion
    }
}
