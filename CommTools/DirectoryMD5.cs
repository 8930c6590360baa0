/*
 * Writes a manifest of MD5 hashes for every file under a directory tree and later checks the tree
 * against it. Create and Check share one text format: for each file, a "[n]" header line, a
 * Filename line with the quoted path relative to the directory, and an MD5 line. Check always
 * reads "<directory>.MD5" next to the directory, so it only finds a manifest that Create wrote to
 * that default place. Mismatches are written to "<directory>.MD5.log" in the same three-line
 * format.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace CommTools
{
    public class DirectoryMD5
    {
        public static void Create(string directoryPath, string md5Path = null)
        {
            // One trailing backslash is removed so that relative paths and the default manifest
            // name come from the bare folder path: "C:\data\" becomes "C:\data", and the manifest
            // becomes "C:\data.MD5".
            if (directoryPath[directoryPath.Length - 1] == '\\')
                directoryPath = directoryPath.Remove(directoryPath.Length - 1);

            if (string.IsNullOrWhiteSpace(md5Path))
                md5Path = directoryPath + ".MD5";

            string[] filenames = Directory.GetFiles(directoryPath, "*", SearchOption.AllDirectories);
            using (var w = new StreamWriter(md5Path))
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    w.WriteLine("[" + (i + 1) + "]");
                    // Cutting directoryPath.Length + 1 characters drops the folder and its
                    // separator, so "C:\data\sub\a.txt" is stored as "sub\a.txt".
                    w.WriteLine("Filename=\"" + filenames[i].Substring(directoryPath.Length + 1) + "\"");
                    w.WriteLine("MD5=" + CommUtils.ComputeMD5Hash(filenames[i]));
                }
            }
            LanrizoLogger.Log(LogLevel.Info, "MD5.Create(directoryPath=" + directoryPath + ") MD5 to " + md5Path);
        }

        public static bool Check(string directoryPath)
        {
            // The same trimming as in Create, so stored relative names resolve against the same
            // folder string.
            if (directoryPath[directoryPath.Length - 1] == '\\')
                directoryPath = directoryPath.Remove(directoryPath.Length - 1);

            string md5Path = directoryPath + ".MD5";
            if (!File.Exists(md5Path) || !Path.GetExtension(md5Path).ToUpper().Contains("MD5"))
            {
                LanrizoLogger.Log(LogLevel.Error, md5Path + " doesn't exist.");
                Console.WriteLine(md5Path + " doesn't exist.");
                return false;
            }

            List<FilepathAndMd5> fileList = new List<FilepathAndMd5>();
            using (StreamReader r = new StreamReader(md5Path))
            {
                string buf = string.Empty;
                while ((buf = r.ReadLine()) != null)
                {
                    // A header is any line that starts with '[' and ends with ']'. The two lines
                    // after it are read as the Filename and MD5 lines, and all other lines are
                    // skipped.
                    if (buf.IndexOf('[') == 0 && buf.IndexOf(']') == buf.Length - 1)
                    {
                        FilepathAndMd5 item = new FilepathAndMd5();

                        buf = r.ReadLine();
                        // Keeps the text after the first '=' and then drops its first and last
                        // characters, which are the quotes Create wrote, before joining it back
                        // onto the folder.
                        buf = buf.Substring(buf.IndexOf('=') + 1);
                        item.Filepath = Path.Combine(directoryPath, buf.Substring(1, buf.Length - 2));

                        buf = r.ReadLine();
                        item.MD5 = buf.Substring(buf.IndexOf('=') + 1);

                        fileList.Add(item);
                    }
                }
            }

            string fileErrList = string.Empty;
            int errFileIndex = 1;
            foreach (var item in fileList)
            {
                // Entries with an empty MD5 are skipped rather than counted as failures. A listed
                // file that no longer exists has no hash and is reported like a changed one.
                if (!string.IsNullOrEmpty(item.MD5) && CommUtils.ComputeMD5Hash(item.Filepath)?.ToUpper() != item.MD5.ToUpper())
                {
                    // Failure entries are numbered from 1 and record the expected hash from the
                    // manifest, not the hash just computed.
                    fileErrList += "[" + (errFileIndex++) + "]\r\n";
                    fileErrList += "Filename=\"" + item.Filepath.Substring(directoryPath.Length + 1) + "\"\r\n";
                    fileErrList += "MD5=" + item.MD5 + "\r\n";
                }
            }

            // Any older result log is deleted first, so a passing check leaves no log file behind.
            string md5LogPath = md5Path + ".log";
            if (File.Exists(md5LogPath))
                File.Delete(md5LogPath);

            if (!string.IsNullOrEmpty(fileErrList))
            {
                LanrizoLogger.Log(LogLevel.Error, "MD5.Check(directoryPath=" + directoryPath + ") by " + md5Path + ") is fail.");
                Console.WriteLine("MD5.Check(directoryPath=" + directoryPath + ") by " + md5Path + ") is fail.");
                File.WriteAllText(md5LogPath, fileErrList);
                return false;
            }
            else
            {
                LanrizoLogger.Log(LogLevel.Info, "MD5.Check(directoryPath=" + directoryPath + ") by " + md5Path + ") is pass.");
                Console.WriteLine("MD5.Check(directoryPath=" + directoryPath + ") by " + md5Path + ") is pass.");
                return true;
            }
        }

        /// <summary>
        /// One parsed manifest entry: the absolute path rebuilt from the stored relative name, and
        /// the expected hash text.
        /// </summary>
        private class FilepathAndMd5
        {
            public string Filepath = string.Empty;
            public string MD5 = string.Empty;
        }
    }
}
