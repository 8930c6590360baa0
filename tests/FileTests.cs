/*
 * Exercises the CommTools file helpers on files under a TempDir. DirectoryMD5 writes a folder's
 * hashes to a sibling .MD5 file, and Check compares against it, logging mismatches to .MD5.log.
 * ComputeMD5Hash hashes one file. The copy methods take source-destination pairs and a CopyMethod
 * deciding over existing targets, and DeleteAllFilesInFolder empties a folder but keeps it.
 */
using CommTools;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    public class FileTests
    {
        /// <summary>
        /// A single source-to-destination pair in the list form the copy methods take.
        /// </summary>
        static List<KeyValuePair<string, string>> Pair(string from, string to) => new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(from, to) };

        [Fact]
        public void DirectoryMD5PassesThenFailsAfterAChange()
        {
            using (var dir = new TempDir())
            {
                string root = Path.Combine(dir.Path, "data");
                dir.File("data/a.txt", "a");
                dir.File("data/sub/b.txt", "b");
                DirectoryMD5.Create(root);
                // The list is written beside the folder as data.MD5 with the uppercase MD5 of "a";
                // a passing Check writes no log.
                Assert.Contains("MD5=0CC175B9C0F1B6A831C399E269772661", File.ReadAllText(root + ".MD5"));
                Assert.True(DirectoryMD5.Check(root));
                Assert.False(File.Exists(root + ".MD5.log"));

                File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "changed");
                Assert.False(DirectoryMD5.Check(root));
                // A changed file is logged by its path relative to the checked folder.
                Assert.Contains("Filename=\"" + Path.Combine("sub", "b.txt") + "\"", File.ReadAllText(root + ".MD5.log"));
                DirectoryMD5.Create(root);   // the list that Check read can be written again
                Assert.True(DirectoryMD5.Check(root));
                // A listed file that the folder no longer holds also fails Check, and a folder
                // that does not exist fails without throwing.
                File.Delete(Path.Combine(root, "a.txt"));
                Assert.False(DirectoryMD5.Check(root));
                Assert.Contains("Filename=\"a.txt\"", File.ReadAllText(root + ".MD5.log"));
                Assert.False(DirectoryMD5.Check(dir.File("none")));
            }
        }

        [Fact]
        public void ComputeMD5HashOfAFile()
        {
            using (var dir = new TempDir())
            {
                // Uppercase hex of the MD5 of "abc"; a missing file or an empty path gives null
                // rather than an exception.
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CommUtils.ComputeMD5Hash(dir.File("a", "abc")));
                Assert.Null(CommUtils.ComputeMD5Hash(dir.File("missing")));
                Assert.Null(CommUtils.ComputeMD5Hash(""));
            }
        }

        [Fact]
        public void CopyMethodsDecideOverExistingFiles()
        {
            using (var dir = new TempDir())
            {
                string src = dir.File("src.txt", "new"), dst = dir.File("out/dst.txt");
                // The default call copies and creates the out folder it needs.
                CommUtils.CopyFiles(Pair(src, dst));
                Assert.Equal("new", File.ReadAllText(dst));

                File.WriteAllText(dst, "old");
                CommUtils.CopyFiles(Pair(src, dst), true, CopyMethod.SkipIfExisted);
                Assert.Equal("old", File.ReadAllText(dst));

                // CopyIfNewerOrNotExist compares write times: a destination an hour newer is kept,
                // one an hour older is replaced.
                File.SetLastWriteTimeUtc(dst, DateTime.UtcNow.AddHours(1));
                CommUtils.CopyFiles(Pair(src, dst), true, CopyMethod.CopyIfNewerOrNotExist);
                Assert.Equal("old", File.ReadAllText(dst));

                File.SetLastWriteTimeUtc(dst, DateTime.UtcNow.AddHours(-1));
                CommUtils.CopyFiles(Pair(src, dst), true, CopyMethod.CopyIfNewerOrNotExist);
                Assert.Equal("new", File.ReadAllText(dst));

                File.WriteAllText(dst, "old");
                CommUtils.CopyFiles(Pair(src, dst), true, CopyMethod.Overwrite);
                Assert.Equal("new", File.ReadAllText(dst));
            }
        }

        [Fact]
        public void CopyFoldersOrFilesMergesTreesAndSkipsMissingSources()
        {
            using (var dir = new TempDir())
            {
                dir.File("a/x.txt", "x");
                dir.File("a/deep/y.txt", "y");
                string file = dir.File("f.txt", "f");
                var list = Pair(Path.Combine(dir.Path, "a"), Path.Combine(dir.Path, "c"));
                list.Add(new KeyValuePair<string, string>(file, Path.Combine(dir.Path, "c", "f.txt")));
                list.Add(new KeyValuePair<string, string>(dir.File("missing"), Path.Combine(dir.Path, "c", "m")));
                // A folder source merges its tree into c and a file source lands at its own path.
                // An absent source is skipped with no exception and no output.
                CommUtils.CopyFoldersOrFiles(list);

                Assert.Equal("y", File.ReadAllText(dir.File("c/deep/y.txt")));
                Assert.Equal("x", File.ReadAllText(dir.File("c/x.txt")));
                Assert.Equal("f", File.ReadAllText(dir.File("c/f.txt")));
                Assert.False(File.Exists(dir.File("c/m")));
            }
        }

        [Fact]
        public void CopyRefusesADestinationOfTheOtherKind()
        {
            using (var dir = new TempDir())
            {
                string file = dir.File("f.txt", "f");
                Directory.CreateDirectory(dir.File("folder"));
                // A file copied onto a folder path throws a plain Exception by default. With false
                // that pair is skipped and the next one still copies. CopyFolders with a file as
                // destination throws as well.
                Assert.Throws<Exception>(() => CommUtils.CopyFiles(Pair(file, dir.File("folder"))));
                var list = Pair(file, dir.File("folder"));
                list.Add(new KeyValuePair<string, string>(file, dir.File("next.txt")));
                CommUtils.CopyFiles(list, false);                                  // goes on past the failure
                Assert.Equal("f", File.ReadAllText(dir.File("next.txt")));
                Assert.Throws<Exception>(() => CommUtils.CopyFolders(Pair(dir.File("folder"), file), true));
                Assert.Throws<ArgumentNullException>(() => CommUtils.CopyFiles(null));
            }
        }

        [Fact]
        public void DeleteAllFilesInFolderKeepsTheFolder()
        {
            using (var dir = new TempDir())
            {
                dir.File("d/a.txt", "a");
                dir.File("d/s/b.txt", "b");
                string folder = dir.File("d");
                // Files and subfolders go but the folder stays. An empty path throws
                // ArgumentNullException and a folder that does not exist throws
                // DirectoryNotFoundException.
                CommUtils.DeleteAllFilesInFolder(folder);
                Assert.True(Directory.Exists(folder));
                Assert.Empty(Directory.GetFileSystemEntries(folder));
                Assert.Throws<ArgumentNullException>(() => CommUtils.DeleteAllFilesInFolder(""));
                Assert.Throws<DirectoryNotFoundException>(() => CommUtils.DeleteAllFilesInFolder(dir.File("none")));
            }
        }
    }
}
