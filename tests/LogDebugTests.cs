/*
 * Drives the static LogDebug.Log through its level mask, size limits and path, then reads back
 * every file it wrote, in name order. Because these settings are static, the constructor resets
 * the mask to all levels and points the path at a fresh folder for each test. Dispose clears the
 * path.
 */
using LogDebug;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>LogDebug.Log through the LogDll stand-in.</summary>
    public class LogDebugTests : IDisposable
    {
        readonly TempDir _dir = new TempDir();

        public LogDebugTests()
        {
            Log.SetLogLevel((int)LogLevel.EnablAll);
            Log.SetMaxFileSize(1024 * 1024);
            Log.SetMaxTotalFileSize(10 * 1024 * 1024);
            Log.SetLogPath(_dir.Path);
        }

        public void Dispose()
        {
            Log.SetLogPath(null);
            _dir.Dispose();
        }

        string Logged() => string.Concat(Directory.GetFiles(_dir.Path).OrderBy(f => f).Select(File.ReadAllText));

        [Fact]
        public void EachLevelIsWrittenWithAndWithoutAnException()
        {
            var ex = new InvalidOperationException("bad");
            Log.t("t1"); Log.v("v1"); Log.d("d1"); Log.i("i1"); Log.w("w1"); Log.e("e1");
            Log.t("t2", ex); Log.v("v2", ex); Log.d("d2", ex); Log.i("i2", ex); Log.w("w2", ex); Log.e("e2", ex);
            string[] lines = Logged().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Each line carries a 24-character prefix before the level tag, and the six plain
            // calls come first, in call order.
            Assert.Equal(new[] { "[T] t1", "[V] v1", "[D] d1", "[I] i1", "[W] w1", "[E] e1" }, lines.Take(6).Select(l => l.Substring(24)));
            Assert.StartsWith("[E] e2, Exception: System.InvalidOperationException: bad", lines.Last().Substring(24));
            // Twelve lines for twelve calls, so an entry with an exception stays on one line.
            Assert.Equal(12, lines.Length);
            // A null exception argument throws NullReferenceException rather than logging without
            // one.
            Assert.Throws<NullReferenceException>(() => Log.i("x", null));
        }

        [Fact]
        public void TheMaskFiltersLevels()
        {
            Log.SetLogLevel((int)(LogLevel.W | LogLevel.E));
            // W | E reads back as 48, so W and E are the bits 16 and 32.
            Assert.Equal(48, Log.GetLogLevel());
            Log.i("info"); Log.w("warn"); Log.e("error"); Log.d("debug");
            Assert.Equal(new[] { "[W] warn", "[E] error" }, Logged().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(24)));
            Log.SetLogLevel((int)LogLevel.DisableAll);
            Log.e("nothing");
            Assert.DoesNotContain("nothing", Logged());
        }

        [Fact]
        public void ThePathIsSetAndCleared()
        {
            Assert.Equal(_dir.Path, Log.GetLogPath());
            // An empty path stops writing, and a null path also reads back as "".
            Log.SetLogPath("");
            Assert.Equal("", Log.GetLogPath());
            Log.i("nowhere");
            Log.SetLogPath(null);
            Assert.Equal("", Log.GetLogPath());
            Assert.DoesNotContain("nowhere", Logged());
        }
    }
}
