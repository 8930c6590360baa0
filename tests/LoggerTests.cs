/*
 * Checks LanrizoLogger through the files it writes into a fresh temporary folder. The logger is
 * static, so its settings stay in the process from one test to the next. Each test calls
 * Initialize with a path and options, logs some lines, then counts or reads the app*.log files.
 * Dispose uninitializes the logger and puts the count and size limits back, so the next test
 * starts from the same state. Daily rolling is forced by moving the private _lastLogDate field
 * back a day through reflection.
 */
using CommTools;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class LoggerTests : IDisposable
    {
        readonly TempDir _dir = new TempDir();

        public void Dispose()
        {
            LanrizoLogger.UnInitialize();
            // Puts back a file count of 10 and a size of 1024 * 1024 bytes, so the small limits
            // set by a rolling test do not reach the next test.
            LanrizoLogger.SetParameter(10, 1024 * 1024);
            _dir.Dispose();
        }

        /// <summary>
        /// The pattern also matches rolled files, since the rolling tests count them with this same
        /// pattern in the same folder.
        /// </summary>
        string[] LogFiles() => Directory.GetFiles(_dir.Path, "app*.log");

        [Fact]
        public void WritesOnlyLevelsAtOrAboveTheSetOne()
        {
            Assert.Equal(LogReturnCode.Success, LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Warn));
            Assert.Equal(LogLevel.Warn, LanrizoLogger.GetLogLevel());
            LanrizoLogger.LogInfo("quiet");
            LanrizoLogger.LogError("loud");
            // UnInitialize comes before the read, and the test relies on the file being complete
            // at that point.
            LanrizoLogger.UnInitialize();

            string text = File.ReadAllText(Assert.Single(LogFiles()));
            Assert.DoesNotContain("quiet", text);
            // The expected text shows the line format: the level in angle brackets, a tab, the
            // calling class and method in brackets, a tab, then the message.
            Assert.Contains("<Error>\t[LoggerTests.WritesOnlyLevelsAtOrAboveTheSetOne()]\tloud", text);
        }

        [Fact]
        public void OffAndUninitialisedLogNothing()
        {
            Assert.Equal(LogReturnCode.NotInitialized, LanrizoLogger.LogError("x"));
            // A blank path is rejected with ParameterError instead of being initialised.
            Assert.Equal(LogReturnCode.ParameterError, LanrizoLogger.Initialize(" "));
            Assert.Equal(LogReturnCode.Success, LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Off));
            // With LogLevel.Off, Initialize still succeeds, but every log call reports
            // NotInitialized and no file is created.
            Assert.Equal(LogReturnCode.NotInitialized, LanrizoLogger.LogFatal("x"));
            Assert.Empty(LogFiles());
        }

        [Fact]
        public void SizeRollingKeepsTheFileCount()
        {
            LanrizoLogger.SetParameter(3, 100);
            // Each 120-character line is longer than the 100-byte limit, so twelve writes outgrow
            // three files many times over; the assertion shows that rolling deletes files down to
            // the count of 3.
            LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Trace, LogType.LogFileSizeRolling);
            for (int i = 0; i < 12; i++)
            {
                LanrizoLogger.LogTrace(new string('x', 120));
                Thread.Sleep(5);
            }
            Assert.Equal(3, LogFiles().Length);
        }

        [Fact]
        public void ThreadsRollingTogetherLoseNoLineAndAnUnlimitedCountKeepsEveryFile()
        {
            // A one-byte size makes almost every line roll, and a count of ulong.MaxValue keeps
            // every file. The line total across all files therefore checks that concurrent rolls
            // drop nothing: 8 writers × 250 lines = 2000.
            LanrizoLogger.SetParameter(ulong.MaxValue, 1);
            LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Trace, LogType.LogFileSizeRolling, true, false);
            // The event holds all eight writers until go.Set, so they start together; LongRunning
            // gives each writer its own thread.
            var go = new ManualResetEventSlim();
            var writers = Enumerable.Range(0, 8).Select(t => Task.Factory.StartNew(() =>
            {
                go.Wait();
                for (int i = 0; i < 250; i++)
                    Assert.Equal(LogReturnCode.Success, LanrizoLogger.LogInfo("line"));
            }, TaskCreationOptions.LongRunning)).ToArray();
            go.Set();
            Task.WaitAll(writers);
            LanrizoLogger.UnInitialize();
            Assert.Equal(2000, LogFiles().Sum(f => File.ReadAllLines(f).Length));
        }

        [Fact]
        public void SizeModeKeepsOnlyTheCurrentFile()
        {
            LanrizoLogger.SetParameter(3, 100);
            // LogFileSize, unlike LogFileSizeRolling, leaves only one file after the limit is
            // passed four times.
            LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Trace, LogType.LogFileSize);
            for (int i = 0; i < 4; i++)
            {
                LanrizoLogger.LogTrace(new string('x', 120));
                Thread.Sleep(5);
            }
            Assert.Single(LogFiles());
        }

        [Fact]
        public void DailyRollingStartsANewFileOnANewDay()
        {
            LanrizoLogger.Initialize(_dir.File("app.log"), LogLevel.Trace, LogType.LogDailyRolling);
            LanrizoLogger.LogTrace("first day");
            Thread.Sleep(5);
            // Moves the recorded last log date back one day, so the next write sees a day change
            // without waiting for midnight. The field is private and static, hence the reflection
            // with a null target.
            typeof(LanrizoLogger).GetField("_lastLogDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Now.AddDays(-1));
            LanrizoLogger.LogTrace("second day");
            Assert.Equal(2, LogFiles().Length);
            // After the roll, FilePath names the new current file, which holds the second day's
            // line.
            Assert.Contains("second day", File.ReadAllText(LanrizoLogger.FilePath));
        }
    }
}
