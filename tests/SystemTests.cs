/*
 * Checks CommUtils' WinPE detection through a registry key the test creates and removes,
 * GetFreeSize on a ready drive, and the unused drive letters on a host whose drives have no
 * letters.
 */
using CommTools;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SystemTests
    {
        const string WinPEKey = @"Software\Microsoft\Windows NT\CurrentVersion\WinPE";

        [Fact]
        public void WinPEIsReadFromTheRegistry()
        {
            // Removed first, without throwing if it is absent, so the answers without WinPE are
            // checked from a known state.
            Registry.LocalMachine.DeleteSubKeyTree(WinPEKey, false);
            Assert.Null(CommUtils.GetWinPEVersion());
            Assert.False(CommUtils.IsWinPE());
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(WinPEKey))
                {
                    key.SetValue("Version", "10.0");
                }
                // Version is returned as it is stored, and once the key and value exist, IsWinPE
                // is true.
                Assert.Equal("10.0", CommUtils.GetWinPEVersion());
                Assert.True(CommUtils.IsWinPE());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(WinPEKey, false);
            }
        }

        [Fact]
        public void FreeSizeOfAReadyDrive()
        {
            DriveInfo drive = DriveInfo.GetDrives().First(d => d.IsReady && d.TotalSize > 0);
            Assert.InRange(CommUtils.GetFreeSize(drive.Name), 1, drive.TotalSize);
            // A name that is no drive throws; Assert.Throws accepts only the exact type
            // System.Exception, not a subclass of it.
            Assert.Throws<System.Exception>(() => CommUtils.GetFreeSize("#"));
        }

        [Fact]
        public void UnusedLettersAreAllLettersWhenNoDriveHasOne()
        {
            // Mono names this machine's drives by their mount points ("/", "/proc"...): no letter is in use.
            Assert.Equal(Enumerable.Range('A', 26).Select(c => (char)c + ":"), CommUtils.GetUnusedDriverLetters());
        }
    }
}
