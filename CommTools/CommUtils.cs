/*
 * Gathers static Windows helpers for setup work: copying files and folders, running diskpart
 * scripts, launching processes, querying drives and the OS version, ejecting media, and switching
 * between the desktop, the Start screen and full-screen apps. The disk and command helpers all
 * funnel into RunProcess, which passes the executable through ConvertPath, logs the command line
 * and exit code, and waits for the child to exit. RunCommand, RunDism, RunDiskPart,
 * SetMbrActivePartition and ExecuteFromIni build on it. The copy helpers call one another in a
 * chain: CopyFoldersOrFiles sorts pairs into files and folders, and CopyFolders recurses into
 * subfolders and hands each folder's files to CopyFiles. The process-wide current directory is
 * shared state: SearchPathInAllDrives changes it for a while and then restores it, and the
 * diskpart helpers write their script files into it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CommTools
{
    public partial class CommUtils
    {
        #region Fields (1)

        /// <summary>
        /// Specifies a method to return the drive letter of a DriveInfo.
        /// </summary>
        private static Func<DriveInfo, string> driveLetterSelector = item => item.Name.Substring(0, 1);

        #endregion Fields

        // Usage: CleanAndFormat(0, "ntfs", true);
        /// <summary>
        /// Cleans up the specified disk and creates a new partition.
        /// </summary>
        /// <returns>True for success, false if any failure</returns>
        public static bool CleanAndFormat(uint Disk, string fileSystem = "ntfs", bool gpt = false)
        {
            // Builds a diskpart script one line at a time. With Disk 0 and gpt true it reads:
            // select disk 0, clean, convert gpt, create partition primary, format fs=ntfs override
            // quick. The clean step removes every partition on the selected disk, so all data on
            // it is lost before the single new primary partition is created.
            StringBuilder diskpartScript = new StringBuilder();
            diskpartScript.AppendLine("select disk " + Disk);
            diskpartScript.AppendLine("clean");
            // convert gpt has to come after clean, because diskpart converts only a disk that has
            // no partitions.
            if (gpt)
                diskpartScript.AppendLine("convert gpt");
            diskpartScript.AppendLine("create partition primary");
            diskpartScript.AppendLine("format fs=" + fileSystem + " override quick");

            // Success means only that diskpart exited with code 0. The script's own output is not
            // inspected.
            return RunDiskPart(diskpartScript.ToString()) == 0;
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex digits, or null when the path is null, empty
        /// or names no existing file. The stream is opened read-only with FileShare.Read and an 8
        /// KB buffer, so other readers can keep the file open while it is hashed.
        /// </summary>
        public static string ComputeMD5Hash(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (!File.Exists(filePath))
            {
                return null;
            }
            using (MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider())
            {
                using (FileStream rs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8 * 1024))
                {
                    hash.ComputeHash(rs);
                    rs.Close();
                }
                // Hash holds the digest only once ComputeHash has finished. Each byte becomes two
                // uppercase hex digits, so 0x0A gives "0A".
                byte[] bytes = hash.Hash;
                StringBuilder sb = new StringBuilder();
                foreach (byte b in bytes)
                {
                    sb.Append(string.Format("{0:X2}", b));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Replaces each %NAME% token with that variable's value from the given scope. The default
        /// scope is the machine, so user and process variables are not seen unless another target
        /// is passed. A token with no value, or whose lookup throws, stays as written: "%WINDIR%\x"
        /// may become "C:\Windows\x", while "%NOPE%" is kept. A name cannot contain a percent sign,
        /// tab or line break.
        /// </summary>
        public static string ConvertEnvironmentVariable(string text, EnvironmentVariableTarget target = EnvironmentVariableTarget.Machine)
        {
            return Regex.Replace(text, "%([^%\\t\\r\\n]+)%",
                m => {
                    try {
                        return Environment.GetEnvironmentVariable(m.Groups[1].ToString(), target) ?? m.ToString();}
                    catch { return m.ToString(); }}, RegexOptions.Singleline);
        }

        /// <summary>
        /// Copy files.
        /// </summary>
        /// <param name="copyList">Format of list: List&lt;KeyValuePair&lt;source_full_path, destination_full_path&gt;&gt;. This function does not support wild characters like '*' and '?'.</param>
        /// <param name="stopIfAnyFail">Whether to stop copying if any fails or not.</param>
        public static void CopyFiles(List<KeyValuePair<string, string>> copyList, bool stopIfAnyFail = true, CopyMethod copyMethod = CopyMethod.Overwrite)
        {
            // A null list is rejected before anything is copied.
            if (copyList == null)
            {
                throw new ArgumentNullException("copyList", "[CopyFiles] Please specify 'copyList'.");
            }

            foreach (KeyValuePair<string, string> copyItem in copyList)
            {
                string sourcePath = copyItem.Key;
                string fullDestPath = copyItem.Value;
                if (string.IsNullOrWhiteSpace(sourcePath)
                    || string.IsNullOrWhiteSpace(fullDestPath))
                {
                    // Do nothing if either source and destination path is empty or contains only whitespaces.
                    continue;
                }

                LanrizoLogger.LogInfo("[CopyFiles] Copy " + sourcePath + " to " + fullDestPath + " ...");

                // Check if the destination file exists
                if (File.Exists(fullDestPath))
                {
                    // With Overwrite, an existing destination is replaced by File.Copy below.
                    // SkipIfExisted leaves any existing file untouched.
                    if (copyMethod == CopyMethod.SkipIfExisted)
                    {
                        LanrizoLogger.LogInfo("[CopyFiles] " + fullDestPath + " exist, skip copying.");
                        continue;
                    }
                    else if (copyMethod == CopyMethod.CopyIfNewerOrNotExist
                        && (new FileInfo(fullDestPath).LastWriteTimeUtc > new FileInfo(sourcePath).LastWriteTimeUtc))
                    {
                        // CopyIfNewerOrNotExist skips only when the destination is strictly newer
                        // than the source. Equal write times still lead to a copy.
                        LanrizoLogger.LogInfo("[CopyFiles] " + fullDestPath + " exist and is newer than " + sourcePath + ", skip copying.");
                        continue;
                    }
                }
                else if (Directory.Exists(fullDestPath))
                {
                    // File.Copy cannot overwrite a folder, so a folder at the destination path
                    // counts as a failure: it is logged, then skipped or thrown according to
                    // stopIfAnyFail.
                    LanrizoLogger.LogError("[CopyFiles] " + fullDestPath + " exist but is a folder.");
                    if (!stopIfAnyFail)
                    {
                        continue;
                    }
                    else
                    {
                        throw new Exception(fullDestPath + " exist but is a folder.");
                    }
                }

                try
                {
                    // Check if the folder exists; if not, then create
                    string dir = Path.GetDirectoryName(fullDestPath);
                    if (!Directory.Exists(dir))
                    {
                        LanrizoLogger.LogInfo("[CopyFiles] Create " + dir + "...");
                        Directory.CreateDirectory(dir);
                    }

                    // Copy
                    File.Copy(sourcePath, fullDestPath, true);
                }
                catch (Exception ex)
                {
                    // Any error from creating the folder or from the copy itself, such as a
                    // missing source, is logged. It is then rethrown unchanged or skipped,
                    // depending on stopIfAnyFail.
                    LanrizoLogger.LogError("[CopyFiles] Failed copying " + sourcePath + " to " + fullDestPath + ": " + ex.Message);
                    if (stopIfAnyFail)
                    {
                        throw;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Copy (from) one folder (to another).
        /// <example>/*Merge folder A and B to C*/CopyFolder(new KeyValuePair&lt;s, t&gt;("A", "C"), new KeyValuePair&lt;s, t&gt;("B", "C"))</example>
        /// /*Wrong copy (A is copied to C/A instead of C)*/CopyFolder(new KeyValuePair&lt;s, t&gt;("A", "C/A");
        /// </summary>
        /// <param name="copyList">Format of list: List&lt;KeyValuePair&lt;path_of_folder_1, path_of_folder_2&gt;&gt;. This function does not support wild characters like '*' and '?'.</param>
        /// <param name="stopIfAnyFail">Whether to stop copying if any fails or not.</param>
        public static void CopyFolders(List<KeyValuePair<string, string>> copyList, bool stopIfAnyFail, CopyMethod copyMethod = CopyMethod.Overwrite)
        {
            if (copyList == null)
            {
                throw new ArgumentNullException("copyList", "[CopyFolders] Please specify 'copyList'.");
            }

            foreach (KeyValuePair<string, string> copyItem in copyList)
            {
                string sourcePath = copyItem.Key;
                string fullDestPath = copyItem.Value;
                if (string.IsNullOrWhiteSpace(sourcePath)
                    || string.IsNullOrWhiteSpace(fullDestPath))
                {
                    // Do nothing if either source and destination path is empty or contains only whitespaces.
                    continue;
                }

                LanrizoLogger.LogInfo("[CopyFiles] Copy " + sourcePath + " to " + fullDestPath + " ...");

                // Check if folder_path_2 exists, it should be `null` (no exception thrown) if it does not.
                if (File.Exists(fullDestPath))
                {
                    LanrizoLogger.LogError("[CopyFolders] " + fullDestPath + " exist but is a file.");
                    if (stopIfAnyFail)
                    {
                        throw new Exception(fullDestPath + " exist but is a file.");
                    }
                    else
                    {
                        continue;
                    }
                }

                // Each pair copies the contents of the source folder into the destination, merging
                // with whatever is already there. The destination is created when missing.
                if (!Directory.Exists(fullDestPath))
                {
                    // Create folder & root folder if not exists
                    LanrizoLogger.LogInfo("[CopyFolders] Create " + fullDestPath + "...");
                    try
                    {
                        Directory.CreateDirectory(fullDestPath);
                    }
                    catch (Exception ex)
                    {
                        LanrizoLogger.LogError("[CopyFolders] Failed creating " + fullDestPath + ": " + ex.Message);
                        // Unlike the other failures, a destination folder that cannot be created
                        // is always rethrown, whatever stopIfAnyFail says, so nothing beneath it
                        // is attempted.
                        throw;
                    }
                }

                // Process subfolders
                DirectoryInfo sourceDirInfo = new DirectoryInfo(sourcePath);
                // A missing or unreadable source folder makes EnumerateDirectories throw here.
                // This method does not catch that exception, so it propagates regardless of
                // stopIfAnyFail.
                List<KeyValuePair<string, string>> subFolderCopyList = new List<KeyValuePair<string, string>>();
                foreach (DirectoryInfo dir in sourceDirInfo.EnumerateDirectories())
                {
                    subFolderCopyList.Add(new KeyValuePair<string, string>(dir.FullName, Path.Combine(fullDestPath, dir.Name)));
                }
                // Subfolders are copied recursively, depth first, before this folder's own files.
                // The same stopIfAnyFail and copyMethod apply at every level.
                CopyFolders(subFolderCopyList, stopIfAnyFail, copyMethod);

                // Process sub files
                List<KeyValuePair<string, string>> subFileCopyList = new List<KeyValuePair<string, string>>();
                foreach (FileInfo fi in sourceDirInfo.EnumerateFiles())
                {
                    subFileCopyList.Add(new KeyValuePair<string, string>(fi.FullName, Path.Combine(fullDestPath, fi.Name)));
                }
                // Files go through CopyFiles, so copyMethod decides for each file whether an
                // existing destination is overwritten, skipped, or replaced only when it is older.
                CopyFiles(subFileCopyList, stopIfAnyFail, copyMethod);
            }
        }

        /// <summary>
        /// Copies each listed folder or file, skipping sources that don't exist.
        /// </summary>
        /// <param name="copyList">Format: {"source_folder_path", "destination_file_path"}.</param>
        public static void CopyFoldersOrFiles(List<KeyValuePair<string, string>> copyList, bool stopIfAnyFail = true, CopyMethod copyMethod = CopyMethod.Overwrite)
        {
            // Each source is classified by what exists on disk at this moment: a file path goes to
            // CopyFiles, a folder path to CopyFolders, and anything else only produces a warning.
            // All folder pairs are copied before any file pair, whatever their order in copyList,
            // so a file pair whose destination lies inside a copied folder is applied last.
            List<KeyValuePair<string, string>> copyFolderList = new List<KeyValuePair<string, string>>();
            List<KeyValuePair<string, string>> copyFileList = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> pair in copyList)
            {
                if (File.Exists(pair.Key))
                {
                    copyFileList.Add(pair);
                }
                else if (Directory.Exists(pair.Key))
                {
                    copyFolderList.Add(pair);
                }
                else
                {
                    LanrizoLogger.LogWarn(pair.Key + " doesn't exist, skip copying.");
                }
            }
            CopyFolders(copyFolderList, stopIfAnyFail, copyMethod);
            CopyFiles(copyFileList, stopIfAnyFail, copyMethod);
        }

        // Usage: DeleteAllFilesInFolder("Folder_Path");
        /// <summary>
        /// Deletes the files within the specified folder, but keeps the folder itself.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.IO.DirectoryNotFoundException"/>
        public static void DeleteAllFilesInFolder(string folderPath)
        {
            // Null and empty paths raise ArgumentNullException. A whitespace-only path passes this
            // check and then fails the existence test below with DirectoryNotFoundException.
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentNullException("folderPath", "folderPath cannot be null or empty string.");
            }
            else if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException("The folder '" + folderPath + "' does not exist.");
            }
            else
            {
                // Deletes sub folders.
                string[] foldersInFolder = Directory.GetDirectories(folderPath);
                // Each subfolder is deleted together with its whole tree. Only the entries listed
                // by GetDirectories and GetFiles at the time of the call are removed.
                foreach (string subFolder in foldersInFolder)
                {
                    Directory.Delete(subFolder, true);
                }

                // Deletes sub files.
                string[] filesInFolder = Directory.GetFiles(folderPath);
                foreach (string subFile in filesInFolder)
                {
                    File.Delete(subFile);
                }
            }
        }

        /// <summary>
        /// Ejects the media of all CD-ROM drives.
        /// </summary>
        public static void EjectMedia()
        {
            // Tries every drive reported as CD-ROM, taking the first character of its root name as
            // the letter. An exception from one drive, such as one that cannot be opened, ends the
            // loop, so the later drives are not ejected.
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.DriveType == DriveType.CDRom)
                {
                    EjectMedia(driveInfo.Name[0]);
                }
            }
        }

        /// <summary>
        /// Ejects the media of the specified drive.
        /// </summary>
        /// <param name="driveLetter">The disk drive letter.</param>
        /// <exception cref="System.IO.IOException"/>
        public static void EjectMedia(char driveLetter)
        {
            // Builds a device path of the form \\.\E:, so CreateFile opens the volume itself
            // rather than a file on it.
            string devicePath = "\\\\.\\" + driveLetter + ":";
            IntPtr handle = Win32Api.CreateFile(devicePath, 3221225472u, 0u, IntPtr.Zero, 3, 0, IntPtr.Zero);
            // CreateFile reports failure with the invalid handle value, which is -1 as a pointer.
            // In that case nothing is sent to the drive.
            if ((long)handle == -1L)
            {
                throw new IOException("Unable to open drive " + driveLetter);
            }

            uint returnedBytes = 0u;
            // The single control request passes no input or output buffer, and the handle is
            // closed right after it.
            Win32Api.DeviceIoControl(handle, 2967560u, IntPtr.Zero, 0u, IntPtr.Zero, 0u, out returnedBytes, IntPtr.Zero);
            Win32Api.CloseHandle(handle);
        }

        /// <summary>
        /// Uses local time from DateTime.Now, so the result follows the machine's time zone. The
        /// format is a four-digit year, month and day separated by dashes, then 24-hour hours,
        /// minutes and seconds separated by colons.
        /// </summary>
        public static string GetDateTime()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
        }


        /// <summary>
        /// Get Version from a specified file's full path.
        /// </summary>
        /// <param name="fullPath">Full path of a file.</param>
        /// <param name="formatted">If it's true, return: "X, X, X, X"; Otherwise return "X.X.X.X" (which is the default version format).</param>
        public static string GetFileVersion(string fullPath, bool formatted = true)
        {
            // Reads ProductVersion, not FileVersion. GetVersionInfo throws FileNotFoundException
            // for a missing file, while a file with no version resource yields null, which is
            // returned unchanged in both modes.
            string version = FileVersionInfo.GetVersionInfo(fullPath).ProductVersion;
            if (!formatted || version == null)
            {
                return version;
            }
            else
            {
                return String.Join(", ", version.Split('.', ' ', ','));
            }
        }

        /// <summary>
        /// Get available size (in bytes) from the specified drive letter.
        /// </summary>
        /// <exception cref="Exception">If the specified drive letter doesn't exist or is unready.</exception>
        public static long GetFreeSize(string driveLetter)
        {
            // The letter is matched case-insensitively as a prefix of the drive's root name, so
            // "c", "C:" and "c:\" all select C:\. An empty string matches the first ready drive,
            // and null throws here before the loop starts.
            driveLetter = driveLetter.ToLower();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady
                    && !string.IsNullOrWhiteSpace(drive.Name)
                    && drive.Name.ToLower().StartsWith(driveLetter))
                {
                    // TotalFreeSpace counts all free bytes on the volume and ignores any per-user
                    // quota, which AvailableFreeSpace would apply.
                    return drive.TotalFreeSpace;
                }
            }

            // Drives that are not ready, such as an empty optical drive, are skipped, so asking
            // for one ends here with the same exception as an unknown letter.
            throw new Exception("The specified drive letter doesn't exist or is unready.");
        }

        public static string GetPathWithoutDiskID(string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException("fullPath", "fullPath cannot be null.");
            }
            // Removes one ASCII letter plus the volume separator at the very start, so
            // "C:\Windows" becomes "\Windows". UNC and relative paths come back unchanged.
            return Regex.Replace(fullPath, "^[a-zA-Z]" + Path.VolumeSeparatorChar, "");
        }

        /// <param name="target">Process(WMI only for `CurrentProcess`), Machine or User.</param>
        public static ProcessorArchitecture GetSystemArchitecture(EnvironmentVariableTarget target = EnvironmentVariableTarget.Machine)
        {
            // By default this reads the machine-scope value rather than the current process's, so
            // a 32-bit process on a 64-bit system still sees the machine's architecture.
            string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", target);
            ProcessorArchitecture arch_parse;
            // Parsing ignores case, so "AMD64" becomes Amd64 and "x86" becomes X86. A missing
            // variable, or a name with no matching enum member such as "ARM64", gives None.
            if (Enum.TryParse<ProcessorArchitecture>(arch, true, out arch_parse))
            {
                return arch_parse;
            }
            else
            {
                return ProcessorArchitecture.None;
            }
        }

        /// <remarks>From http://www.csharphelp.com/2006/05/find-an-unused-drive-letter-in-c/.</remarks>
        public static string[] GetUnusedDriverLetters()
        {
            List<string> unUsedLetter = new List<string>();
            // Every drive the system reports counts as used, ready or not. driveLetterSelector
            // reduces each one to the first character of its root name.
            string[] usedLetter = DriveInfo.GetDrives().Select(driveLetterSelector).ToArray();
            // UpperCase A && A + 25 (Z).
            for (int i = Convert.ToInt16('A'); i <= Convert.ToInt16('Z'); i++)
            {
                // Letters are compared ignoring case. Free ones are returned in alphabetical order
                // with a colon appended, so when only C: is used the result starts "A:", "B:",
                // "D:".
                if (!usedLetter.Contains(Convert.ToChar(i).ToString(), StringComparer.OrdinalIgnoreCase))
                {
                    unUsedLetter.Add((char)i + ":");
                }
            }
            return unUsedLetter.ToArray();
        }

        public static WindowsOS GetWindowsOS()
        {
            OperatingSystem os = Environment.OSVersion;
            // Win32Windows marks the 9x family, where major version 4 is split by minor version. A
            // 4.10 build with revision 2222 is reported as Windows98SE, and any other 4.10 build
            // as Windows98.
            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (os.Version.Major)
                {
                    case 4:
                        switch (os.Version.Minor)
                        {
                            case 0:
                                return WindowsOS.Windows95;
                            case 10:
                                return (os.Version.Revision == 2222 ? WindowsOS.Windows98SE : WindowsOS.Windows98);
                            case 90:
                                return WindowsOS.WindowsME;
                        }
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // On the NT family, 5.0 is Windows2000 and every other 5.x is WindowsXP, while 6.0
                // to 6.3 map to Vista through 8.1. Major versions 10 and above, and any unlisted
                // minor version, fall through to Unknown.
                switch (os.Version.Major)
                {
                    case 3:
                        return WindowsOS.WindowsNT3;
                    case 4:
                        return WindowsOS.WindowsNT4;
                    case 5:
                        return (os.Version.Minor == 0 ? WindowsOS.Windows2000 : WindowsOS.WindowsXP);
                    case 6:
                        if (os.Version.Minor == 0)
                        {
                            return WindowsOS.WindowsVista;
                        }
                        else if (os.Version.Minor == 1)
                        {
                            return WindowsOS.Windows7;
                        }
                        else if (os.Version.Minor == 2)
                        {
                            // Environment.OSVersion can report 6.2 on later releases when the
                            // application is not manifested for them, and such systems then come
                            // out as Windows8.
                            return WindowsOS.Windows8;
                        }
                        else if (os.Version.Minor == 3)
                        {
                            return WindowsOS.Windows81;
                        }
                        break;
                }
            }
            return WindowsOS.Unknown;
        }

        public static string GetWinPEVersion()
        {
            try
            {
                // When the key exists but has no Version value, GetValue returns its third
                // argument. That argument is an enum, not a string, so the as cast turns this case
                // into null, just as a missing key does. Any exception, such as denied registry
                // access, also yields null.
                return Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion\\WinPE", "Version", RegistryValueKind.String) as string;
            }
            catch
            {
                return null;
            }
        }

        /// <remarks>See also: http://stackoverflow.com/a/10894703/2045272.</remarks>
        /// <exception cref="System.InvalidOperationException"/>
        public static bool IsStartMenu()
        {
            // Creates the shell's app-visibility COM object by its class ID and asks whether the
            // launcher is visible. Any result other than S_OK throws instead of returning false.
            // Each call creates a new instance.
            Guid startViewClass = new Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514");
            Type t = Type.GetTypeFromCLSID(startViewClass);

            Win32Api.IAppVisibility av = (Win32Api.IAppVisibility)Activator.CreateInstance(t);
            bool isVisible = false;
            if (av.IsLauncherVisible(out isVisible) != Win32Api.HRESULT.S_OK)
            {
                throw new InvalidOperationException("IsLauncherVisible() failed.");
            }
            return isVisible;
        }

        /// <remarks>See https://msdn.microsoft.com/en-us/library/windows/desktop/hh706902(v=vs.85).aspx for more information.</remarks>
        public static bool IsMetroAppFromMonitor(IntPtr monitorHandle)
        {
            // Uses the same COM class as IsStartMenu, here asking for the visibility state on one
            // monitor. Only MAV_APP_VISIBLE counts as true, every other state returns false, and a
            // failed HRESULT throws.
            Guid startViewClass = new Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514");
            Type t = Type.GetTypeFromCLSID(startViewClass);

            Win32Api.IAppVisibility av = (Win32Api.IAppVisibility)Activator.CreateInstance(t);
            Win32Api.MONITOR_APP_VISIBILITY mav;
            if (av.GetAppVisibilityOnMonitor(monitorHandle, out mav) != Win32Api.HRESULT.S_OK)
            {
                throw new InvalidOperationException("GetAppVisibilityOnMonitor() failed.");
            }
            return mav == Win32Api.MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE;
        }

        public static bool IsMetroAppFromWindow(IntPtr windowHandle)
        {
            // Finds the monitor that holds the window, then delegates to IsMetroAppFromMonitor. A
            // zero monitor handle throws instead of being passed on.
            IntPtr monitor = Win32Api.MonitorFromWindow(windowHandle, 2);
            if (monitor == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed getting monitor from window.");
            }
            return IsMetroAppFromMonitor(monitor);
        }

        public static bool IsMetroUI()
        {
            IntPtr foregroundWindowHandle = Win32Api.GetForegroundWindow();
            // The || short-circuits: when the Start screen is visible, the foreground-window check
            // never runs. Both checks can throw, and this method does not catch.
            return IsStartMenu() || IsMetroAppFromWindow(foregroundWindowHandle);
        }

        public static bool IsWinPE()
        {
            // Any non-empty registry Version value counts as WinPE. GetWinPEVersion already turns
            // errors into null, so this returns false rather than throwing.
            return !string.IsNullOrEmpty(GetWinPEVersion());
        }

        /// <summary>
        /// Force to restart the system without any event.
        /// </summary>
        /// <remarks>Having <paramref name="timeout"/> larger than 0 and <paramref name="forceRestart"/> seems to do nothing.</remarks>
        public static void Reboot(bool forceRestart = false, uint timeout = 0)
        {
            try
            {
                // For timeout 30 with forceRestart the arguments become "/r /t 30 /f". The call
                // returns as soon as shutdown starts, so its exit code is never seen. Only a
                // failure to start shutdown at all falls back to wpeutil reboot.
                RunProcessWithoutWaiting("shutdown", "/r /t " + timeout + (forceRestart ? " /f" : ""));
            }
            catch
            {
                RunProcessWithoutWaiting("wpeutil", "reboot");
            }
        }

        /// <exception cref="System.ArgumentNullException"/>
        /// <returns>Exit code.</returns>
        public static int RunProcess(string executeFile, string arguments = null, bool createNoWindow = true, bool useShellExecute = false, string workingDirectory = null, ProcessCallback callback = null)
        {
            // Null, empty and whitespace-only executable names are all rejected with
            // ArgumentNullException before anything is launched.
            if (string.IsNullOrWhiteSpace(executeFile))
            {
                throw new ArgumentNullException("executeFile", "Please specify 'executeFile'.");
            }
            // Convert %...% 
            executeFile = CommUtils.ConvertPath(executeFile);

            LanrizoLogger.Log(LogLevel.Info, "[RunProcess] " + executeFile + " " + arguments);
            using (Process proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = createNoWindow;
                proc.StartInfo.UseShellExecute = useShellExecute;
                // CreateNoWindow has no effect when shell execute is on, so in that mode
                // createNoWindow is honoured by hiding the window instead.
                if (useShellExecute)
                {
                    if (createNoWindow)
                    {
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                }

                proc.StartInfo.FileName = executeFile;
                proc.StartInfo.Arguments = arguments ?? String.Empty;
                // A working directory that is empty or does not exist is ignored rather than
                // causing a failure. The child then starts in this process's current directory.
                if (!string.IsNullOrEmpty(workingDirectory)
                    && Directory.Exists(workingDirectory))
                {
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                }

                proc.Start();
                // Run callback function if any
                if (callback != null)
                {
                    // The callback runs after Start, so it receives a live process, and enabling
                    // events first lets it subscribe to Exited. It runs on this thread, and
                    // WaitForExit is reached only after it returns.
                    proc.EnableRaisingEvents = true;
                    callback(proc);
                }
                proc.WaitForExit();
                
                // The exit code is logged as eight hex digits, so -1 appears as FFFFFFFF.
                LanrizoLogger.Log(LogLevel.Info, "[RunProcess] exit code=" + proc.ExitCode.ToString("X8"));
                return proc.ExitCode;
            }
        }

        public static int RunProcess(string executeFile, out string stdOutput, out string stdError, string arguments = null, bool createNoWindow = true, bool useShellExecute = false, string workingDirectory = null, ProcessCallback callback = null)
        {
            stdOutput = null;
            stdError = null;

            if (string.IsNullOrWhiteSpace(executeFile))
            {
                throw new ArgumentNullException("executeFile", "Please specify 'executeFile'.");
            }
            // Convert %...% 
            executeFile = CommUtils.ConvertPath(executeFile);

            LanrizoLogger.Log(LogLevel.Info, "[RunProcess] " + executeFile + " " + arguments);
            using (Process proc = new Process())
            {
                proc.StartInfo.CreateNoWindow = createNoWindow;
                proc.StartInfo.UseShellExecute = useShellExecute;
                if (useShellExecute)
                {
                    if (createNoWindow)
                    {
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                }

                proc.StartInfo.FileName = executeFile;
                proc.StartInfo.Arguments = arguments ?? String.Empty;
                if (!string.IsNullOrEmpty(workingDirectory)
                    && Directory.Exists(workingDirectory))
                {
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                }

                // Redirecting the standard streams requires shell execute to be off, so passing
                // useShellExecute true makes Start throw InvalidOperationException.
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.StartInfo.RedirectStandardInput = true;
                proc.Start();
                
                // Run callback function if any
                if (callback != null)
                {
                    proc.EnableRaisingEvents = true;
                    callback(proc);
                }
                // Nothing more is written, so a child that reads its input sees its end.
                proc.StandardInput.Close();

                // Read both streams while the process runs so a full pipe cannot block it.
                Task<string> stdErrorTask = proc.StandardError.ReadToEndAsync();
                // Standard output is read to its end on this thread, which returns only when the
                // child closes the stream, normally when it exits.
                stdOutput = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                stdError = stdErrorTask.Result;
                
                LanrizoLogger.Log(LogLevel.Info, "[RunProcess] exit code=" + proc.ExitCode.ToString("X8"));
                return proc.ExitCode;
            }
        }

        public static void RunProcessWithoutWaiting(string executeFile, string arguments = null, bool createNoWindow = true, bool useShellExecute = false, string workingDirectory = null, ProcessCallback callback = null)
        {
            if (string.IsNullOrWhiteSpace(executeFile))
            {
                throw new ArgumentNullException("executeFile", "Please specify 'executeFile'.");
            }
            // Convert %...% 
            executeFile = CommUtils.ConvertPath(executeFile);

            LanrizoLogger.Log(LogLevel.Info, "[RunProcessWithoutWaiting] " + executeFile + " " + arguments);
            // Starts the process and returns as soon as Start and the optional callback finish. No
            // exit code is observed, so a caller cannot tell from this method whether the program
            // succeeded.
            Process proc = new Process();
            {
                proc.StartInfo.CreateNoWindow = createNoWindow;
                proc.StartInfo.UseShellExecute = useShellExecute;
                if (useShellExecute)
                {
                    if (createNoWindow)
                    {
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                }

                proc.StartInfo.FileName = executeFile;
                proc.StartInfo.Arguments = arguments ?? String.Empty;
                if (!string.IsNullOrEmpty(workingDirectory)
                    && Directory.Exists(workingDirectory))
                {
                    proc.StartInfo.WorkingDirectory = workingDirectory;
                }

                proc.Start();

                // Run callback function if any
                if (callback != null)
                {
                    proc.EnableRaisingEvents = true;
                    callback(proc);
                }
            }
        }

        /// <exception cref="System.ArgumentNullException"/>
        public static int RunCommand(string command, bool createNoWindow = true, string workingDirectory = null, ProcessCallback callback = null)
        {
            // The command goes to cmd.exe after /C, so pipes, redirection and cmd's built-in
            // commands work. The returned code is cmd's own exit code, and shell execute is always
            // off here.
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentNullException("command", "Please specify 'command'.");
            }
            else
            {
                return RunProcess("cmd.exe", "/C " + command, createNoWindow, false, workingDirectory, callback);
            }
        }

        public static int RunDism(string[] arguments, bool createNoWindow = true, string workingDirectory = null, ProcessCallback callback = null)
        {
            // Arguments are joined with single spaces and are not quoted, so any argument that
            // contains spaces must already carry its own quotes.
            return RunProcess("dism", String.Join(" ", arguments), createNoWindow, false, workingDirectory, callback);
        }

        public static int RunDiskPart(string diskpartScript, bool createNoWindow = true, string workingDirectory = null, ProcessCallback callback = null)
        {
            // Picks a random file name that does not exist yet. The name is relative, so the
            // script file lands in the current directory.
            string tempFilePath;
            do
            {
                tempFilePath = Path.GetRandomFileName();
            } while (File.Exists(tempFilePath));

            using (StreamWriter sw = new StreamWriter(tempFilePath))
            {
                sw.WriteLine(diskpartScript);
            }

            // The script path is quoted, and the working directory passed on is null. diskpart
            // therefore starts in this process's current directory, where the relative script file
            // was written.
            int exitCode = RunProcess("Diskpart", "/s \"" + tempFilePath + "\"", createNoWindow, false, null, callback);

            // Removing the script is best effort: the exit code is returned whether or not the
            // delete succeeds.
            try
            {
                File.Delete(tempFilePath);
            }
            catch { }
            return exitCode;
        }

        /// <summary>
        /// Search all drives for the specified partial paths(e.g. "Windows\System32"). Note these paths are interpreted differently.
        /// <para>For example: `SearchPathInAllDrives(new string[] { "$WinPEDriver$" }, out driverFolderPath, new DriveType[] { DriveType.Removable })`.</para>
        /// </summary>
        /// <remarks>
        /// <para>For each drive, it sets the current directory to the root. i.e.: `SetCurrentDirectory(X:)`.</para>
        /// </remarks>
        public static void SearchPathInAllDrives(string[] relativePath, out string[] fullPath, DriveType[] searchDriveType = null)
        {
            fullPath = null;
            if (relativePath == null)
            {
                throw new ArgumentNullException("relativePath", "Please specify 'relativePath'.");
            }
            // With no list given, every drive type except Unknown is searched.
            if (searchDriveType == null)
            {
                searchDriveType = new DriveType[]{DriveType.CDRom, DriveType.Fixed, DriveType.Network, DriveType.NoRootDirectory, DriveType.Ram, DriveType.Removable};
            }

            List<DriveType> _typeList = new List<DriveType>(searchDriveType);

            // The result array lines up with relativePath by index. An entry stays null when no
            // searched drive contains that path.
            fullPath = new string[relativePath.Length];

            string originalCurDir = null;
            try
            {
                originalCurDir = Directory.GetCurrentDirectory();
                foreach (DriveInfo drvInfo in DriveInfo.GetDrives())
                {
                    try
                    {
                        // Drives of types not in the list, and drives that are not ready, are
                        // skipped.
                        if ((searchDriveType != null && !_typeList.Contains(drvInfo.DriveType))
                            || !drvInfo.IsReady)
                        {
                            continue;
                        }

                        // Making the drive root the current directory lets each relative path
                        // resolve against it, so "Windows\System32" is checked as
                        // X:\Windows\System32 on every drive. Drives are visited in GetDrives
                        // order and each entry is filled only once, so the first drive that has
                        // the path wins. An error on one drive is ignored and the search moves on.
                        Directory.SetCurrentDirectory(drvInfo.Name);
                        for (int i = 0; i < relativePath.Length; i++)
                        {
                            if (fullPath[i] == null)
                            {
                                if (File.Exists(relativePath[i])
                                    || Directory.Exists(relativePath[i]))
                                {
                                    fullPath[i] = Path.GetFullPath(relativePath[i]);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                // Restore the original current directory.
                try
                {
                    // The current directory belongs to the whole process, so it is restored even
                    // after errors. If the original folder no longer exists, the process stays at
                    // the last drive root searched.
                    if (Directory.Exists(originalCurDir))
                    {
                        Directory.SetCurrentDirectory(originalCurDir);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets the specified partition as active partition in MBR disk.
        /// </summary>
        /// <param name="disk">The disk number. Default is 0.</param>
        /// <param name="partition">The partition number (note that it starts from 1 in various partition management software). It must be between 1 and 128.</param>
        public static void SetMbrActivePartition(uint partition, uint disk = 0)
        {
            // Partition numbers start at 1, as in diskpart. 0 and anything above 128 are rejected
            // before any script is written.
            if (partition == 0 || partition > 128)
            {
                throw new ArgumentException("Invalid partition index.", "Partition");
            }
            // Create temporary script file
            string tempFilePath;
            // Same random-name scheme as RunDiskPart: the script is a relative file in the current
            // directory.
            do
            {
                tempFilePath = Path.GetRandomFileName();
            } while (File.Exists(tempFilePath));
            using (StreamWriter sw = new StreamWriter(tempFilePath))
            {
                sw.WriteLine("select disk " + disk);
                sw.WriteLine("select partition " + partition);
                sw.WriteLine("active");
                sw.Close();
            }
            // Execute to set as active partition.
            if (RunProcess("DISKPART", "/s " + tempFilePath) != 0)
            {
                // Execute failed
                try { File.Delete(tempFilePath); } catch { }
                // The script file is removed, best effort, on both the failure path and the normal
                // path.
                throw new Exception("Failed setting disk=" + disk + " partition=" + partition + " active.");
            }
            // Delete temporary script file
            try { File.Delete(tempFilePath); } catch { }
        }

        // Reference: http://stackoverflow.com/questions/10894703/windows-8-start-screen-visibility
        /// <returns>True if success; Otherwise false.</returns>
        public static bool SwitchBetweenDesktopAndStartMenu()
        {
            // Finds the taskbar's top-level window by its class name. If it is absent there is
            // nothing to send to, and the method returns false.
            IntPtr hwnd = Win32Api.FindWindow("Shell_TrayWnd", null);
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            else
            {
                // SendMessage waits until the taskbar has handled the system command, but the
                // reply is not examined. True therefore means only that the message reached an
                // existing window.
                Win32Api.SendMessage(hwnd, Win32Api.WM_SYSCOMMAND, (IntPtr)61744, IntPtr.Zero);
            }
            return true;
        }

        /// <returns>Returns true if success; Otherwise returns false.</returns>
        public static bool SwitchToDesktopFromMetroApp()
        {
            LanrizoLogger.LogTrace("SwitchToDesktopFromMetroApp()");

            IntPtr hwnd = Win32Api.FindWindow("Shell_TrayWnd", null);
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            else
            {
                // Two command messages go to the taskbar window, the second sent 100 ms after the
                // first returns. As above, true means only that the window was found.
                Win32Api.SendMessage(hwnd, Win32Api.WM_COMMAND, (IntPtr)419, IntPtr.Zero);
                Thread.Sleep(100);
                Win32Api.SendMessage(hwnd, Win32Api.WM_COMMAND, (IntPtr)416, IntPtr.Zero);
            }
            return true;
        }

        /// <summary>
        /// For Windows 8.1. Toggle between Desktop and Start Menu.
        /// <para>Windows 10/8 Desktop mode: Handle 000B0CFa, WindowClass WindowsForms10.Window.8.app.0.378734a, WindowCaption.</para>
        /// <para>Windows 8.1 Desktop mode: Handle 0027010E, WindowClass Windows.UI.Core.CoreWindow, WindowCaption(!!, "任务切换").</para>
        /// <para>Windows 8.1 Start Menu mode: Handle 002701A4, WindowClass Windows.UI.Core.CoreWindow, WindowCaption("Start").</para>
        /// </summary>
        /// <returns>True if succeed; Otherwise false.</returns>
        public static bool SwitchToDesktop()
        {
            // Order matters here: the foreground window's monitor is checked only when the Start
            // screen is not visible. A screen that shows neither counts as success without sending
            // anything. Any exception from the COM or window checks becomes false.
            try
            {
                if (IsStartMenu()) // Windows.UI.Core.CoreWindow "Start" (INVISIBLE)
                {
                    LanrizoLogger.LogInfo("Current mode is StartMenu.");
                    return SwitchBetweenDesktopAndStartMenu();
                }
                else if (IsMetroAppFromWindow(Win32Api.GetForegroundWindow())) // In other mode.
                {
                    LanrizoLogger.LogInfo("Current mode is MetroApp.");
                    return SwitchToDesktopFromMetroApp();
                }
                else
                {
                    LanrizoLogger.LogInfo("Current mode is Desktop.");
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Processes numbered sections prefix_001, prefix_002 and so on, up to prefix_256, in
        /// order. It stops at the first section that has none of the download keys and no ExecFile.
        /// It returns 0 when every processed section succeeds; otherwise it returns the number of
        /// the first section whose download failed or whose command exited non-zero. With prefix
        /// "Setup", a failing third section returns 3.
        /// </summary>
        public static int ExecuteFromIni(IniTable exeIniTable,
                                        string sectionPrefix,
                                        Dictionary<string, string> mappingTable = null)
        {
            bool fileExeSectionExists = true;
            for (int i = 1; i <= 256 && fileExeSectionExists != false; ++i)
            {
                fileExeSectionExists = false;
                int res = -1;
                // D3 pads the counter to three digits, so section 7 is read as prefix_007.
                string section_name = sectionPrefix + "_" + string.Format("{0:D3}", i);

                string http_path = exeIniTable[section_name]["DownloadFromServer"];
                string http_file = exeIniTable[section_name]["DownloadFromFile"];
                string localHTTP_Path = exeIniTable[section_name]["DownloadTo"];
                string saveAsFileName = exeIniTable[section_name]["DownloadFileName"];
                string localexe_path = exeIniTable[section_name]["ExecFile"];
                string localexe_param = exeIniTable[section_name]["Param"];
                string localexe_createdir = exeIniTable[section_name]["CreateDir"];
                bool localexe_delete = String.Compare(exeIniTable[section_name]["DeleteAfterExec"], "true", true) == 0;
                LanrizoLogger.LogInfo("ExecuteIni process: " + section_name);
                // Do mapping
                if (mappingTable != null)
                {
                    // Every mapping key is replaced in each value except DownloadFromServer.
                    // Mappings apply in the dictionary's enumeration order, so the text produced
                    // by one replacement can be rewritten by a later one.
                    foreach (var mappingInfo in mappingTable)
                    {
                        http_file = http_file.Replace(mappingInfo.Key, mappingInfo.Value);
                        localHTTP_Path = localHTTP_Path.Replace(mappingInfo.Key, mappingInfo.Value);
                        saveAsFileName = saveAsFileName.Replace(mappingInfo.Key, mappingInfo.Value);
                        localexe_path = localexe_path.Replace(mappingInfo.Key, mappingInfo.Value);
                        localexe_param = localexe_param.Replace(mappingInfo.Key, mappingInfo.Value);
                        localexe_createdir = localexe_createdir.Replace(mappingInfo.Key, mappingInfo.Value);
                    }
                }
                // Any single download key is enough to attempt a download. The URL joins server
                // and file with '/', and the target joins folder and name with '\', so an empty
                // folder still yields a path like "\name".
                if (!string.IsNullOrEmpty(http_path) || !string.IsNullOrEmpty(http_file) || !string.IsNullOrEmpty(localHTTP_Path) || !string.IsNullOrEmpty(saveAsFileName))
                {
                    fileExeSectionExists = true;
                    string downloadURL = http_path + "/" + http_file;
                    string saveAsFullPath = localHTTP_Path + @"\" + saveAsFileName;
                    LanrizoLogger.LogTrace("Download From " + downloadURL + " to " + saveAsFullPath);
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(downloadURL, saveAsFullPath);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed download ends the whole run at once, before this section's
                        // ExecFile and before any later section.
                        LanrizoLogger.LogError(e.Message);
                        return i;
                    }

                    // CreateDir is used only inside the download branch, after a successful
                    // download. A section that has only ExecFile never creates it.
                    if (!string.IsNullOrEmpty(localexe_createdir))
                    {
                        LanrizoLogger.LogTrace("Create Folder: " + localexe_createdir);
                        Directory.CreateDirectory(localexe_createdir);
                    }
                }
                if (!string.IsNullOrEmpty(localexe_path))
                {
                    fileExeSectionExists = true;
                    // Wraps the text as ""path" params", so that cmd /C strips the outer pair of
                    // quotes and the path stays quoted. For path C:\a b\x.exe and params /q the
                    // text is ""C:\a b\x.exe" /q".
                    var localexe_cmd = "\"" + "\"" + localexe_path + "\"" + " " + localexe_param + "\"";
                    LanrizoLogger.LogInfo(localexe_cmd);
                    // The window is shown because createNoWindow is false, and RunCommand waits
                    // for the command to finish before the next section starts.
                    res = CommUtils.RunCommand(localexe_cmd, createNoWindow: false);
                    if (res != 0)
                    {
                        return i;
                    }
                    // DeleteAfterExec removes the downloaded file, not ExecFile, and only after
                    // the command returned 0. The flag is a case-insensitive match on "true".
                    if (localexe_delete && File.Exists(localHTTP_Path + "\\" + saveAsFileName))
                    {
                        LanrizoLogger.LogTrace("File Delete: " + localHTTP_Path + "\\" + saveAsFileName);
                        File.Delete(localHTTP_Path + @"\" + saveAsFileName);
                    }
                }

            }
            // Reached after the 256th section or after the first empty section.
            return 0;
        }
    }
}
