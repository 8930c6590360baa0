/*
 * Runs WimFile against a tar archive the constructor packs from two folders, "1" and "2", which
 * the tests treat as image indexes 1 and 2. Each test gets a fresh temporary folder, and the
 * DISM_MOUNTS variable points into it; Dispose clears the variable and removes the folder. The
 * tests cover applying an index, failures carrying the code 00000057, reading through mounts and
 * unmounting, and Cleanup after UnmountAll.
 */
using CommTools;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>WimFile through the dism stand-in, on an image the test packs itself.</summary>
    public class WimTests : IDisposable
    {
        /// <summary>
        /// Each test instance owns this folder. The two-argument File calls write the text that the
        /// assertions later read back, such as the three characters of "bcd".
        /// </summary>
        readonly TempDir _dir = new TempDir();
        readonly string _image;

        public WimTests()
        {
            Environment.SetEnvironmentVariable("DISM_MOUNTS", _dir.File("mounts.txt"));
            _dir.File("src/1/Windows/System32/config/system", "hive");
            _dir.File("src/2/boot/bcd", "bcd");
            _image = _dir.File("install.wim");
            // A non-zero exit code here means no image exists, so the constructor fails before any
            // test body runs.
            Assert.Equal(0, CommUtils.RunProcess("tar", $"-cf \"{_image}\" -C \"{_dir.File("src")}\" 1 2"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DISM_MOUNTS", null);
            _dir.Dispose();
        }

        [Fact]
        public void ApplyExtractsTheIndex()
        {
            var wim = new WimFile(_image);
            wim.Apply(_dir.File("new/target"), 2);
            Assert.Equal("bcd", File.ReadAllText(_dir.File("new/target/boot/bcd")));
        }

        [Fact]
        public void ApplyFailureRemovesTheCreatedFolderAndNamesTheCode()
        {
            var wim = new WimFile(_image);
            // Index 3 is not in the archive, so Apply must throw, and the message must carry the
            // code in parentheses.
            var ex = Assert.Throws<Exception>(() => wim.Apply(_dir.File("new"), 3));
            Assert.Contains("(DISM: 00000057)", ex.Message);
            // The target folder did not exist before the call, so a failed Apply has to delete it.
            Assert.False(Directory.Exists(_dir.File("new")));
            Assert.Throws<ArgumentNullException>(() => wim.Apply(""));
            Assert.Throws<FileNotFoundException>(() => new WimFile(_dir.File("missing.wim")));
        }

        [Fact]
        public void MountedImagesAreReadThenUnmounted()
        {
            using (var wim = new WimFile(_image))
            {
                // m1 does not exist yet, while m2 is created first; the end of the test checks
                // that only the folder the test created itself is removed.
                wim.Mount(_dir.File("m1"));
                Directory.CreateDirectory(_dir.File("m2"));
                // The third argument makes this mount read-only, which is why the file written
                // under m2 does not reach the image.
                wim.Mount(_dir.File("m2"), 2, true);

                Assert.Equal("config", wim.GetDirectory(@"Windows/System32/config").Name);
                // GetDirectory with no index returns index 1's mount. Its FullName may end in a
                // separator, so that is trimmed before the compare.
                Assert.Equal(_dir.File("m1"), wim.GetDirectory().FullName.TrimEnd('/'));
                Assert.Equal(3, wim.GetFile("boot/bcd", 2).Length);
                Assert.Null(wim.GetFile("boot/missing", 2));
                Assert.Null(wim.GetDirectory("nowhere"));
                // An index with no mount is an ArgumentException, not a null result; a missing
                // path under a mounted index returns null.
                Assert.Throws<ArgumentException>(() => wim.GetFile("boot/bcd", 3));
                Assert.Throws<ArgumentException>(() => wim.GetDirectory(".", 3));

                File.WriteAllText(_dir.File("m1/Windows/new.txt"), "kept");
                File.WriteAllText(_dir.File("m2/boot/new.txt"), "dropped");
                wim.Unmount(1);
                Assert.False(Directory.Exists(_dir.File("m1")));
                // After Unmount, index 1 is forgotten, so unmounting it again or reading it
                // throws.
                Assert.Throws<ArgumentException>(() => wim.Unmount(1));
                Assert.Throws<ArgumentException>(() => wim.GetDirectory());
            }
            // Disposing unmounts index 2 but keeps m2, because it existed before the mount; it
            // must be left empty.
            Assert.True(Directory.Exists(_dir.File("m2")));
            Assert.Empty(Directory.GetFileSystemEntries(_dir.File("m2")));

            // The writable mount's change went into the image, the read-only one's did not.
            new WimFile(_image).Apply(_dir.File("check"), 1);
            Assert.Equal("kept", File.ReadAllText(_dir.File("check/Windows/new.txt")));
            // The second Apply reuses the same target, so index 2's files land beside index 1's.
            // The check only needs new.txt to be absent under boot.
            new WimFile(_image).Apply(_dir.File("check"), 2);
            Assert.False(File.Exists(_dir.File("check/boot/new.txt")));
        }

        [Fact]
        public void UnmountAllAndCleanupForgetEveryMount()
        {
            var wim = new WimFile(_image);
            wim.Mount(_dir.File("a"));
            wim.Mount(_dir.File("b"), 2);
            // Mounting a second index on a folder that is already in use fails with the same code
            // as a bad index.
            var ex = Assert.Throws<Exception>(() => wim.Mount(_dir.File("b"), 1));
            Assert.Contains("DISM: 00000057", ex.Message);
            // The failed mount must not delete b, which still holds index 2.
            Assert.True(Directory.Exists(_dir.File("b")));
            wim.UnmountAll();
            Assert.False(Directory.Exists(_dir.File("a")) || Directory.Exists(_dir.File("b")));
            // Cleanup runs with nothing mounted; the test only requires that it does not throw.
            wim.Cleanup();
        }
    }
}
