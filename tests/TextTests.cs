/*
 * Covers CommUtils' text and path helpers, the ordinal and encoding extension methods,
 * GetDateTime, GetFileVersion and ExceptionHandler's message formatting. Each test passes small
 * inputs and compares exact strings, so separators, prefixes and line endings are all part of what
 * is checked.
 */
using CommTools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void PathTokensAndTableReplace()
        {
            string app = Path.GetDirectoryName(typeof(CommUtils).Assembly.Location);
            // %A% turns into %B%, which is then turned into b, so the result of one entry is
            // replaced again by another.
            var table = new Dictionary<string, string> { { "%A%", "%B%" }, { "%B%", "b" } };
            // %RELATIVE_PATH% becomes "." and %APPLICATION_PATH% becomes the folder of the
            // CommUtils assembly.
            Assert.Equal(@".\x\" + app + @"\b", CommUtils.ConvertPath(@"%RELATIVE_PATH%\x\%APPLICATION_PATH%\%A%", table));
            Assert.Null(CommUtils.ConvertPath(null));
        }

        [Fact]
        public void InvalidCharactersAreReplaced()
        {
            char badName = Path.GetInvalidFileNameChars()[0], badPath = Path.GetInvalidPathChars()[0];
            // Invalid file name characters become the given character, while invalid path
            // characters become a space by default.
            Assert.Equal("a_b", CommUtils.ConvertInvalidFileName("a" + badName + "b", '_'));
            Assert.Equal("a b", CommUtils.ConvertInvalidPathName("a" + badPath + "b"));
            Assert.Null(CommUtils.ConvertInvalidFileName(null));
        }

        [Fact]
        public void EnvironmentVariablesAreExpanded()
        {
            Environment.SetEnvironmentVariable("PA_TEST_VAR", "value");
            Assert.Equal("[value]", CommUtils.ConvertEnvironmentVariable("[%PA_TEST_VAR%]", EnvironmentVariableTarget.Process));
            // An unset variable is left as written, percent signs included.
            Assert.Equal("[%PA_NOT_SET_VAR%]", CommUtils.ConvertEnvironmentVariable("[%PA_NOT_SET_VAR%]", EnvironmentVariableTarget.Process));
        }

        [Fact]
        public void DiskIdIsStripped()
        {
            // Path.VolumeSeparatorChar builds the drive part with the separator of the running
            // platform.
            Assert.Equal(@"\Windows", CommUtils.GetPathWithoutDiskID("C" + Path.VolumeSeparatorChar + @"\Windows"));
            Assert.Equal(@"\Windows", CommUtils.GetPathWithoutDiskID(@"\Windows"));
            Assert.Throws<ArgumentNullException>(() => CommUtils.GetPathWithoutDiskID(null));
        }

        [Fact]
        public void SlashesRoundTrip()
        {
            var utils = new CommUtils();
            string text = "it's \"x\" \\ `y`";
            string escaped = utils.AddSlashes(text);
            // Single and double quotes, the backslash and the backtick each get a backslash in
            // front, and StripSlashes removes exactly those.
            Assert.Equal("it\\'s \\\"x\\\" \\\\ \\`y\\`", escaped);
            Assert.Equal(text, utils.StripSlashes(escaped));
        }

        [Fact]
        public void OrdinalsAndEncodings()
        {
            // 11th, 12th, 113th and 111th show that numbers ending in 11 to 13 take "th" whatever
            // their last digit.
            Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "12th", "113th", "21st", "102nd" },
                         Array.ConvertAll(new[] { 1, 2, 3, 4, 11, 12, 113, 21, 102 }, n => n.ToOrdinal()));
            Assert.Equal("111th", 111u.ToOrdinal());
            Assert.Equal("22nd", 22u.ToOrdinal());
            // A character outside ASCII becomes '?'.
            Assert.Equal("caf?", "café".UnicodeToAscii());
            Assert.Equal("abc", "abc".AsciiToUnicode());
        }

        [Fact]
        public void DateTimeIsTheCurrent24HourTime()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            DateTime now = DateTime.ParseExact(CommUtils.GetDateTime(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The lower bound is one second back, cut down to a whole second, because the
            // formatted time drops fractions. For example, 10:00:05.7 becomes 10:00:04.7 and then
            // 10:00:04.
            Assert.InRange(now, before.AddTicks(-before.Ticks % TimeSpan.TicksPerSecond), DateTime.Now);
        }

        [Fact]
        public void FileVersionIsFormattedOrPlain()
        {
            string dll = typeof(TextTests).Assembly.Location;
            Assert.Equal("1.2.3.4", CommUtils.GetFileVersion(dll, false));
            // Without false, the parts are joined with ", ".
            Assert.Equal("1, 2, 3, 4", CommUtils.GetFileVersion(dll));
        }

        static void Thrower(int n) => throw new InvalidOperationException("boom " + n);

        [Fact]
        public void ExceptionMessagesFollowTheOptions()
        {
            var inner = new IOException("inner");
            Exception thrown = null;
            try { Thrower(7); } catch (Exception ex) { thrown = ex; }

            // A default ExceptionHandler shows only the message.
            Assert.Equal("Message: boom 7", new ExceptionHandler().GetExceptionMessage(thrown));
            // The parts are joined by CRLF, and the method is shown by its name and parameter
            // list.
            Assert.Equal("Exception type: System.InvalidOperationException\r\nMethod: Thrower(Int32 n)\r\nMessage: boom 7",
                         ExceptionHandler.GetExceptionMessage(thrown, ExceptionShowOption.ShowMessage | ExceptionShowOption.ShowMethod | ExceptionShowOption.ShowExceptionType));
            string withTrace = new ExceptionHandler(ExceptionShowOption.ShowSource | ExceptionShowOption.ShowStackTrace).GetExceptionMessage(thrown);
            // The stack trace starts on the line after its label.
            Assert.StartsWith("Source: Tests\r\nStackTrace:\r\n", withTrace);
            Assert.Contains("Thrower", withTrace);
            // The full message lists the outer exception and then the inner one; null gives an
            // empty list.
            Assert.Equal(new[] { "outer", "inner" }, ExceptionHandler.GetFullExceptionMessage(new Exception("outer", inner)));
            Assert.Empty(ExceptionHandler.GetFullExceptionMessage(null));
        }
    }
}
